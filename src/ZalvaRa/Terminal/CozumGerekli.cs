using System;
namespace ZalvaRa.Terminal { [Serializable] internal sealed class CozumGerekli:Exception { public readonly string Anahtar; public CozumGerekli(string b):base("#coz:"+b){ Anahtar=b; } } }
