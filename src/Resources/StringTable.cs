/*
 * Serves a fixed set of strings out of one shared UTF-8 byte array, decoding each string the first
 * time it is asked for and keeping the result. Each numbered getter pairs its own Cache slot with
 * a fixed byte offset and byte length in Utf8Data. If that slot is still null, the getter calls
 * DecodeString, which decodes the span, stores the text in the same slot and returns it, so later
 * calls skip decoding. The two static arrays are the only state and all getters share them. Both
 * must be assigned before the first getter runs: Utf8Data with at least 3540 bytes and Cache with
 * at least 356 slots.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace Resources
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	internal partial class StringTable
	{
		/// <summary>
		/// Turns bytes offset through offset + length - 1 of Utf8Data into text and records it in
		/// Cache[index]. Offset and length count bytes, not characters, so a span holding
		/// multi-byte characters gives a shorter string. For example, 6 bytes that contain one
		/// two-byte character decode to 5 characters. The index only chooses where the result is
		/// stored and plays no part in which bytes are read.
		/// </summary>
		private static string DecodeString(int index, int offset, int length)
		{
			// Encoding.UTF8 replaces malformed byte sequences with U+FFFD instead of throwing. A
			// null Utf8Data throws ArgumentNullException, and a span running past the end of the
			// array throws ArgumentOutOfRangeException. Spans must start and end on character
			// boundaries: a span that splits a multi-byte character leaves replacement characters
			// at its edge and at the neighbouring entry's edge.
			string text = Encoding.UTF8.GetString(StringTable.Utf8Data, offset, length);
			// The store comes before the return so the caller's null test finds a value next time.
			// GetString never returns null, even for a zero-length span, so a slot once filled is
			// not decoded again. There is no lock. Two threads making the first call to the same
			// getter may both decode and both store; the two strings have equal content, so
			// whichever write lands last changes nothing for callers.
			StringTable.Cache[index] = text;
			return text;
		}

		/// <summary>
		/// Entry 0 covers bytes 0 through 5 (offset 0, length 6). The next entry starts at 6 = 0 +
		/// 6, which shows the layout: an entry's offset is the previous offset plus the previous
		/// length.
		/// </summary>
		public static string GetString0()
		{
			// The ?? operator evaluates DecodeString only when the slot is null, so each entry is
			// decoded at most once per filled slot. The Cache index read here and the first
			// argument passed must be the same number. Otherwise the getter would read a slot that
			// never fills and would decode on every call.
			return StringTable.Cache[0] ?? StringTable.DecodeString(0, 0, 6);
		}

		/// <summary>
		/// Bytes 6 through 8. Offset 6 plus length 3 ends at 9, where entry 2 begins.
		/// </summary>
		public static string GetString1()
		{
			return StringTable.Cache[1] ?? StringTable.DecodeString(1, 6, 3);
		}

		public static string GetString2()
		{
			return StringTable.Cache[2] ?? StringTable.DecodeString(2, 9, 3);
		}

		/// <summary>
		/// Entry 3 runs from byte 12 for 6 bytes, so entry 4 starts at 18.
		/// </summary>
		public static string GetString3()
		{
			return StringTable.Cache[3] ?? StringTable.DecodeString(3, 12, 6);
		}

		public static string GetString4()
		{
			return StringTable.Cache[4] ?? StringTable.DecodeString(4, 18, 4);
		}

		public static string GetString5()
		{
			// A 12-byte span from 22 through 33. Entry 6 picks up at 34 = 22 + 12.
			return StringTable.Cache[5] ?? StringTable.DecodeString(5, 22, 12);
		}

		public static string GetString6()
		{
			return StringTable.Cache[6] ?? StringTable.DecodeString(6, 34, 13);
		}

		public static string GetString7()
		{
			return StringTable.Cache[7] ?? StringTable.DecodeString(7, 47, 9);
		}

		public static string GetString8()
		{
			return StringTable.Cache[8] ?? StringTable.DecodeString(8, 56, 5);
		}

		public static string GetString9()
		{
			return StringTable.Cache[9] ?? StringTable.DecodeString(9, 61, 6);
		}

		/// <summary>
		/// Entry 10 covers bytes 67 through 71, and entry 11 then starts at 72.
		/// </summary>
		public static string GetString10()
		{
			return StringTable.Cache[10] ?? StringTable.DecodeString(10, 67, 5);
		}

		public static string GetString11()
		{
			return StringTable.Cache[11] ?? StringTable.DecodeString(11, 72, 10);
		}

		public static string GetString12()
		{
			return StringTable.Cache[12] ?? StringTable.DecodeString(12, 82, 5);
		}

		public static string GetString13()
		{
			return StringTable.Cache[13] ?? StringTable.DecodeString(13, 87, 8);
		}

		public static string GetString14()
		{
			return StringTable.Cache[14] ?? StringTable.DecodeString(14, 95, 12);
		}

		public static string GetString15()
		{
			return StringTable.Cache[15] ?? StringTable.DecodeString(15, 107, 12);
		}

		/// <summary>
		/// Entry 16 covers bytes 119 through 125. Entry 17 follows at 126 and ends at 134, so the
		/// next offset is 135.
		/// </summary>
		public static string GetString16()
		{
			return StringTable.Cache[16] ?? StringTable.DecodeString(16, 119, 7);
		}

		public static string GetString17()
		{
			return StringTable.Cache[17] ?? StringTable.DecodeString(17, 126, 9);
		}

		/// <summary>
		/// Length 0 at offset 135. GetString reads no bytes and returns the empty string. That
		/// string is not null, so it is cached and later calls return it directly. The offset is
		/// still checked against the array size, so this entry needs Utf8Data to hold at least 135
		/// bytes.
		/// </summary>
		public static string GetString18()
		{
			return StringTable.Cache[18] ?? StringTable.DecodeString(18, 135, 0);
		}

		/// <summary>
		/// Shares offset 135 with entry 18 because entry 18 takes up no bytes. Entry 19 covers
		/// bytes 135 through 142, and entry 20 begins at 143.
		/// </summary>
		public static string GetString19()
		{
			return StringTable.Cache[19] ?? StringTable.DecodeString(19, 135, 8);
		}

		/// <summary>
		/// A 2-byte span (143 and 144) decodes to one character if the two bytes form a single
		/// two-byte UTF-8 sequence, or to two characters if both are single-byte characters.
		/// </summary>
		public static string GetString20()
		{
			return StringTable.Cache[20] ?? StringTable.DecodeString(20, 143, 2);
		}

		public static string GetString21()
		{
			return StringTable.Cache[21] ?? StringTable.DecodeString(21, 145, 3);
		}

		public static string GetString22()
		{
			return StringTable.Cache[22] ?? StringTable.DecodeString(22, 148, 7);
		}

		public static string GetString23()
		{
			return StringTable.Cache[23] ?? StringTable.DecodeString(23, 155, 8);
		}

		public static string GetString24()
		{
			return StringTable.Cache[24] ?? StringTable.DecodeString(24, 163, 12);
		}

		public static string GetString25()
		{
			return StringTable.Cache[25] ?? StringTable.DecodeString(25, 175, 5);
		}

		public static string GetString26()
		{
			return StringTable.Cache[26] ?? StringTable.DecodeString(26, 180, 11);
		}

		public static string GetString27()
		{
			return StringTable.Cache[27] ?? StringTable.DecodeString(27, 191, 6);
		}

		/// <summary>
		/// The string handed back is the very instance held in Cache[28], so every caller of this
		/// getter shares one object. Strings are immutable, so no caller can change what another
		/// one sees.
		/// </summary>
		public static string GetString28()
		{
			return StringTable.Cache[28] ?? StringTable.DecodeString(28, 197, 12);
		}

		public static string GetString29()
		{
			return StringTable.Cache[29] ?? StringTable.DecodeString(29, 209, 13);
		}

		public static string GetString30()
		{
			return StringTable.Cache[30] ?? StringTable.DecodeString(30, 222, 8);
		}

		public static string GetString31()
		{
			return StringTable.Cache[31] ?? StringTable.DecodeString(31, 230, 8);
		}

		public static string GetString32()
		{
			return StringTable.Cache[32] ?? StringTable.DecodeString(32, 238, 9);
		}

		public static string GetString33()
		{
			return StringTable.Cache[33] ?? StringTable.DecodeString(33, 247, 10);
		}

		public static string GetString34()
		{
			return StringTable.Cache[34] ?? StringTable.DecodeString(34, 257, 8);
		}

		public static string GetString35()
		{
			return StringTable.Cache[35] ?? StringTable.DecodeString(35, 265, 8);
		}

		public static string GetString36()
		{
			return StringTable.Cache[36] ?? StringTable.DecodeString(36, 273, 7);
		}

		public static string GetString37()
		{
			return StringTable.Cache[37] ?? StringTable.DecodeString(37, 280, 7);
		}

		public static string GetString38()
		{
			return StringTable.Cache[38] ?? StringTable.DecodeString(38, 287, 5);
		}

		public static string GetString39()
		{
			return StringTable.Cache[39] ?? StringTable.DecodeString(39, 292, 6);
		}

		/// <summary>
		/// Entry 40 covers bytes 298 through 304, and entry 41 follows at 305.
		/// </summary>
		public static string GetString40()
		{
			return StringTable.Cache[40] ?? StringTable.DecodeString(40, 298, 7);
		}

		public static string GetString41()
		{
			return StringTable.Cache[41] ?? StringTable.DecodeString(41, 305, 8);
		}

		public static string GetString42()
		{
			return StringTable.Cache[42] ?? StringTable.DecodeString(42, 313, 8);
		}

		public static string GetString43()
		{
			return StringTable.Cache[43] ?? StringTable.DecodeString(43, 321, 7);
		}

		public static string GetString44()
		{
			return StringTable.Cache[44] ?? StringTable.DecodeString(44, 328, 8);
		}

		public static string GetString45()
		{
			return StringTable.Cache[45] ?? StringTable.DecodeString(45, 336, 10);
		}

		public static string GetString46()
		{
			return StringTable.Cache[46] ?? StringTable.DecodeString(46, 346, 8);
		}

		public static string GetString47()
		{
			return StringTable.Cache[47] ?? StringTable.DecodeString(47, 354, 10);
		}

		public static string GetString48()
		{
			return StringTable.Cache[48] ?? StringTable.DecodeString(48, 364, 8);
		}

		public static string GetString49()
		{
			return StringTable.Cache[49] ?? StringTable.DecodeString(49, 372, 10);
		}

		public static string GetString50()
		{
			return StringTable.Cache[50] ?? StringTable.DecodeString(50, 382, 7);
		}

		public static string GetString51()
		{
			return StringTable.Cache[51] ?? StringTable.DecodeString(51, 389, 6);
		}

		public static string GetString52()
		{
			return StringTable.Cache[52] ?? StringTable.DecodeString(52, 395, 10);
		}

		public static string GetString53()
		{
			return StringTable.Cache[53] ?? StringTable.DecodeString(53, 405, 8);
		}

		public static string GetString54()
		{
			return StringTable.Cache[54] ?? StringTable.DecodeString(54, 413, 7);
		}

		public static string GetString55()
		{
			return StringTable.Cache[55] ?? StringTable.DecodeString(55, 420, 12);
		}

		public static string GetString56()
		{
			return StringTable.Cache[56] ?? StringTable.DecodeString(56, 432, 10);
		}

		/// <summary>
		/// One of the longer entries at 17 bytes: 442 + 17 = 459, where entry 58 starts.
		/// </summary>
		public static string GetString57()
		{
			return StringTable.Cache[57] ?? StringTable.DecodeString(57, 442, 17);
		}

		public static string GetString58()
		{
			return StringTable.Cache[58] ?? StringTable.DecodeString(58, 459, 16);
		}

		public static string GetString59()
		{
			return StringTable.Cache[59] ?? StringTable.DecodeString(59, 475, 12);
		}

		public static string GetString60()
		{
			return StringTable.Cache[60] ?? StringTable.DecodeString(60, 487, 15);
		}

		public static string GetString61()
		{
			return StringTable.Cache[61] ?? StringTable.DecodeString(61, 502, 11);
		}

		public static string GetString62()
		{
			return StringTable.Cache[62] ?? StringTable.DecodeString(62, 513, 12);
		}

		public static string GetString63()
		{
			return StringTable.Cache[63] ?? StringTable.DecodeString(63, 525, 11);
		}

		public static string GetString64()
		{
			return StringTable.Cache[64] ?? StringTable.DecodeString(64, 536, 7);
		}

		public static string GetString65()
		{
			return StringTable.Cache[65] ?? StringTable.DecodeString(65, 543, 10);
		}

		public static string GetString66()
		{
			return StringTable.Cache[66] ?? StringTable.DecodeString(66, 553, 7);
		}

		public static string GetString67()
		{
			return StringTable.Cache[67] ?? StringTable.DecodeString(67, 560, 8);
		}

		public static string GetString68()
		{
			return StringTable.Cache[68] ?? StringTable.DecodeString(68, 568, 9);
		}

		public static string GetString69()
		{
			return StringTable.Cache[69] ?? StringTable.DecodeString(69, 577, 6);
		}

		public static string GetString70()
		{
			return StringTable.Cache[70] ?? StringTable.DecodeString(70, 583, 7);
		}

		public static string GetString71()
		{
			return StringTable.Cache[71] ?? StringTable.DecodeString(71, 590, 10);
		}

		public static string GetString72()
		{
			return StringTable.Cache[72] ?? StringTable.DecodeString(72, 600, 8);
		}

		public static string GetString73()
		{
			return StringTable.Cache[73] ?? StringTable.DecodeString(73, 608, 10);
		}

		public static string GetString74()
		{
			return StringTable.Cache[74] ?? StringTable.DecodeString(74, 618, 6);
		}

		public static string GetString75()
		{
			return StringTable.Cache[75] ?? StringTable.DecodeString(75, 624, 5);
		}

		public static string GetString76()
		{
			return StringTable.Cache[76] ?? StringTable.DecodeString(76, 629, 10);
		}

		/// <summary>
		/// Entry 77 covers bytes 639 through 646, and entry 78 starts at 647.
		/// </summary>
		public static string GetString77()
		{
			return StringTable.Cache[77] ?? StringTable.DecodeString(77, 639, 8);
		}

		public static string GetString78()
		{
			return StringTable.Cache[78] ?? StringTable.DecodeString(78, 647, 10);
		}

		public static string GetString79()
		{
			return StringTable.Cache[79] ?? StringTable.DecodeString(79, 657, 10);
		}

		public static string GetString80()
		{
			return StringTable.Cache[80] ?? StringTable.DecodeString(80, 667, 8);
		}

		public static string GetString81()
		{
			return StringTable.Cache[81] ?? StringTable.DecodeString(81, 675, 7);
		}

		public static string GetString82()
		{
			return StringTable.Cache[82] ?? StringTable.DecodeString(82, 682, 10);
		}

		public static string GetString83()
		{
			return StringTable.Cache[83] ?? StringTable.DecodeString(83, 692, 6);
		}

		public static string GetString84()
		{
			return StringTable.Cache[84] ?? StringTable.DecodeString(84, 698, 12);
		}

		public static string GetString85()
		{
			return StringTable.Cache[85] ?? StringTable.DecodeString(85, 710, 7);
		}

		public static string GetString86()
		{
			return StringTable.Cache[86] ?? StringTable.DecodeString(86, 717, 7);
		}

		public static string GetString87()
		{
			return StringTable.Cache[87] ?? StringTable.DecodeString(87, 724, 6);
		}

		public static string GetString88()
		{
			return StringTable.Cache[88] ?? StringTable.DecodeString(88, 730, 10);
		}

		public static string GetString89()
		{
			return StringTable.Cache[89] ?? StringTable.DecodeString(89, 740, 13);
		}

		public static string GetString90()
		{
			return StringTable.Cache[90] ?? StringTable.DecodeString(90, 753, 7);
		}

		public static string GetString91()
		{
			return StringTable.Cache[91] ?? StringTable.DecodeString(91, 760, 5);
		}

		public static string GetString92()
		{
			return StringTable.Cache[92] ?? StringTable.DecodeString(92, 765, 8);
		}

		public static string GetString93()
		{
			return StringTable.Cache[93] ?? StringTable.DecodeString(93, 773, 13);
		}

		public static string GetString94()
		{
			return StringTable.Cache[94] ?? StringTable.DecodeString(94, 786, 7);
		}

		public static string GetString95()
		{
			return StringTable.Cache[95] ?? StringTable.DecodeString(95, 793, 12);
		}

		public static string GetString96()
		{
			return StringTable.Cache[96] ?? StringTable.DecodeString(96, 805, 10);
		}

		public static string GetString97()
		{
			return StringTable.Cache[97] ?? StringTable.DecodeString(97, 815, 13);
		}

		public static string GetString98()
		{
			return StringTable.Cache[98] ?? StringTable.DecodeString(98, 828, 11);
		}

		public static string GetString99()
		{
			return StringTable.Cache[99] ?? StringTable.DecodeString(99, 839, 17);
		}

		public static string GetString100()
		{
			return StringTable.Cache[100] ?? StringTable.DecodeString(100, 856, 10);
		}

		public static string GetString101()
		{
			return StringTable.Cache[101] ?? StringTable.DecodeString(101, 866, 8);
		}

		public static string GetString102()
		{
			return StringTable.Cache[102] ?? StringTable.DecodeString(102, 874, 8);
		}

		public static string GetString103()
		{
			return StringTable.Cache[103] ?? StringTable.DecodeString(103, 882, 8);
		}

		/// <summary>
		/// A 17-byte span from 890, ending before 907, where entry 105 begins.
		/// </summary>
		public static string GetString104()
		{
			return StringTable.Cache[104] ?? StringTable.DecodeString(104, 890, 17);
		}

		public static string GetString105()
		{
			return StringTable.Cache[105] ?? StringTable.DecodeString(105, 907, 8);
		}

		public static string GetString106()
		{
			return StringTable.Cache[106] ?? StringTable.DecodeString(106, 915, 8);
		}

		public static string GetString107()
		{
			return StringTable.Cache[107] ?? StringTable.DecodeString(107, 923, 9);
		}

		public static string GetString108()
		{
			return StringTable.Cache[108] ?? StringTable.DecodeString(108, 932, 9);
		}

		public static string GetString109()
		{
			return StringTable.Cache[109] ?? StringTable.DecodeString(109, 941, 10);
		}

		public static string GetString110()
		{
			return StringTable.Cache[110] ?? StringTable.DecodeString(110, 951, 10);
		}

		public static string GetString111()
		{
			return StringTable.Cache[111] ?? StringTable.DecodeString(111, 961, 9);
		}

		public static string GetString112()
		{
			return StringTable.Cache[112] ?? StringTable.DecodeString(112, 970, 11);
		}

		public static string GetString113()
		{
			return StringTable.Cache[113] ?? StringTable.DecodeString(113, 981, 7);
		}

		public static string GetString114()
		{
			return StringTable.Cache[114] ?? StringTable.DecodeString(114, 988, 9);
		}

		public static string GetString115()
		{
			return StringTable.Cache[115] ?? StringTable.DecodeString(115, 997, 13);
		}

		public static string GetString116()
		{
			return StringTable.Cache[116] ?? StringTable.DecodeString(116, 1010, 8);
		}

		public static string GetString117()
		{
			return StringTable.Cache[117] ?? StringTable.DecodeString(117, 1018, 6);
		}

		public static string GetString118()
		{
			return StringTable.Cache[118] ?? StringTable.DecodeString(118, 1024, 15);
		}

		public static string GetString119()
		{
			return StringTable.Cache[119] ?? StringTable.DecodeString(119, 1039, 5);
		}

		public static string GetString120()
		{
			return StringTable.Cache[120] ?? StringTable.DecodeString(120, 1044, 5);
		}

		public static string GetString121()
		{
			return StringTable.Cache[121] ?? StringTable.DecodeString(121, 1049, 5);
		}

		public static string GetString122()
		{
			return StringTable.Cache[122] ?? StringTable.DecodeString(122, 1054, 8);
		}

		public static string GetString123()
		{
			return StringTable.Cache[123] ?? StringTable.DecodeString(123, 1062, 8);
		}

		public static string GetString124()
		{
			return StringTable.Cache[124] ?? StringTable.DecodeString(124, 1070, 5);
		}

		public static string GetString125()
		{
			return StringTable.Cache[125] ?? StringTable.DecodeString(125, 1075, 8);
		}

		public static string GetString126()
		{
			return StringTable.Cache[126] ?? StringTable.DecodeString(126, 1083, 9);
		}

		public static string GetString127()
		{
			return StringTable.Cache[127] ?? StringTable.DecodeString(127, 1092, 6);
		}

		public static string GetString128()
		{
			return StringTable.Cache[128] ?? StringTable.DecodeString(128, 1098, 9);
		}

		public static string GetString129()
		{
			return StringTable.Cache[129] ?? StringTable.DecodeString(129, 1107, 4);
		}

		public static string GetString130()
		{
			return StringTable.Cache[130] ?? StringTable.DecodeString(130, 1111, 9);
		}

		public static string GetString131()
		{
			return StringTable.Cache[131] ?? StringTable.DecodeString(131, 1120, 11);
		}

		public static string GetString132()
		{
			return StringTable.Cache[132] ?? StringTable.DecodeString(132, 1131, 7);
		}

		public static string GetString133()
		{
			return StringTable.Cache[133] ?? StringTable.DecodeString(133, 1138, 13);
		}

		public static string GetString134()
		{
			return StringTable.Cache[134] ?? StringTable.DecodeString(134, 1151, 4);
		}

		public static string GetString135()
		{
			return StringTable.Cache[135] ?? StringTable.DecodeString(135, 1155, 9);
		}

		public static string GetString136()
		{
			return StringTable.Cache[136] ?? StringTable.DecodeString(136, 1164, 11);
		}

		public static string GetString137()
		{
			return StringTable.Cache[137] ?? StringTable.DecodeString(137, 1175, 10);
		}

		/// <summary>
		/// 24 bytes from 1185; 1185 + 24 = 1209, the offset of entry 139.
		/// </summary>
		public static string GetString138()
		{
			return StringTable.Cache[138] ?? StringTable.DecodeString(138, 1185, 24);
		}

		public static string GetString139()
		{
			return StringTable.Cache[139] ?? StringTable.DecodeString(139, 1209, 10);
		}

		public static string GetString140()
		{
			return StringTable.Cache[140] ?? StringTable.DecodeString(140, 1219, 5);
		}

		public static string GetString141()
		{
			return StringTable.Cache[141] ?? StringTable.DecodeString(141, 1224, 5);
		}

		public static string GetString142()
		{
			return StringTable.Cache[142] ?? StringTable.DecodeString(142, 1229, 15);
		}

		public static string GetString143()
		{
			return StringTable.Cache[143] ?? StringTable.DecodeString(143, 1244, 14);
		}

		public static string GetString144()
		{
			return StringTable.Cache[144] ?? StringTable.DecodeString(144, 1258, 8);
		}

		public static string GetString145()
		{
			return StringTable.Cache[145] ?? StringTable.DecodeString(145, 1266, 7);
		}

		public static string GetString146()
		{
			return StringTable.Cache[146] ?? StringTable.DecodeString(146, 1273, 10);
		}

		public static string GetString147()
		{
			return StringTable.Cache[147] ?? StringTable.DecodeString(147, 1283, 11);
		}

		public static string GetString148()
		{
			return StringTable.Cache[148] ?? StringTable.DecodeString(148, 1294, 9);
		}

		public static string GetString149()
		{
			return StringTable.Cache[149] ?? StringTable.DecodeString(149, 1303, 9);
		}

		public static string GetString150()
		{
			return StringTable.Cache[150] ?? StringTable.DecodeString(150, 1312, 5);
		}

		public static string GetString151()
		{
			return StringTable.Cache[151] ?? StringTable.DecodeString(151, 1317, 11);
		}

		public static string GetString152()
		{
			return StringTable.Cache[152] ?? StringTable.DecodeString(152, 1328, 7);
		}

		public static string GetString153()
		{
			return StringTable.Cache[153] ?? StringTable.DecodeString(153, 1335, 11);
		}

		public static string GetString154()
		{
			return StringTable.Cache[154] ?? StringTable.DecodeString(154, 1346, 15);
		}

		public static string GetString155()
		{
			return StringTable.Cache[155] ?? StringTable.DecodeString(155, 1361, 11);
		}

		public static string GetString156()
		{
			return StringTable.Cache[156] ?? StringTable.DecodeString(156, 1372, 13);
		}

		public static string GetString157()
		{
			return StringTable.Cache[157] ?? StringTable.DecodeString(157, 1385, 6);
		}

		public static string GetString158()
		{
			return StringTable.Cache[158] ?? StringTable.DecodeString(158, 1391, 11);
		}

		public static string GetString159()
		{
			return StringTable.Cache[159] ?? StringTable.DecodeString(159, 1402, 11);
		}

		public static string GetString160()
		{
			return StringTable.Cache[160] ?? StringTable.DecodeString(160, 1413, 9);
		}

		public static string GetString161()
		{
			return StringTable.Cache[161] ?? StringTable.DecodeString(161, 1422, 9);
		}

		public static string GetString162()
		{
			return StringTable.Cache[162] ?? StringTable.DecodeString(162, 1431, 15);
		}

		public static string GetString163()
		{
			return StringTable.Cache[163] ?? StringTable.DecodeString(163, 1446, 10);
		}

		public static string GetString164()
		{
			return StringTable.Cache[164] ?? StringTable.DecodeString(164, 1456, 4);
		}

		public static string GetString165()
		{
			return StringTable.Cache[165] ?? StringTable.DecodeString(165, 1460, 7);
		}

		public static string GetString166()
		{
			return StringTable.Cache[166] ?? StringTable.DecodeString(166, 1467, 4);
		}

		public static string GetString167()
		{
			return StringTable.Cache[167] ?? StringTable.DecodeString(167, 1471, 7);
		}

		public static string GetString168()
		{
			return StringTable.Cache[168] ?? StringTable.DecodeString(168, 1478, 15);
		}

		public static string GetString169()
		{
			return StringTable.Cache[169] ?? StringTable.DecodeString(169, 1493, 3);
		}

		public static string GetString170()
		{
			return StringTable.Cache[170] ?? StringTable.DecodeString(170, 1496, 4);
		}

		/// <summary>
		/// A one-byte span at 1500. It decodes to one character if that byte is below 0x80; a lone
		/// byte at or above 0x80 is not valid UTF-8 and becomes U+FFFD.
		/// </summary>
		public static string GetString171()
		{
			return StringTable.Cache[171] ?? StringTable.DecodeString(171, 1500, 1);
		}

		public static string GetString172()
		{
			return StringTable.Cache[172] ?? StringTable.DecodeString(172, 1501, 2);
		}

		public static string GetString173()
		{
			return StringTable.Cache[173] ?? StringTable.DecodeString(173, 1503, 9);
		}

		/// <summary>
		/// Another one-byte span, at 1512. Entry 175 begins right after it, at 1513.
		/// </summary>
		public static string GetString174()
		{
			return StringTable.Cache[174] ?? StringTable.DecodeString(174, 1512, 1);
		}

		/// <summary>
		/// 52 bytes from 1513, the longest span in this part of the table. Entry 176 starts at 1565
		/// = 1513 + 52.
		/// </summary>
		public static string GetString175()
		{
			return StringTable.Cache[175] ?? StringTable.DecodeString(175, 1513, 52);
		}

		public static string GetString176()
		{
			return StringTable.Cache[176] ?? StringTable.DecodeString(176, 1565, 9);
		}

		public static string GetString177()
		{
			return StringTable.Cache[177] ?? StringTable.DecodeString(177, 1574, 13);
		}

		public static string GetString178()
		{
			return StringTable.Cache[178] ?? StringTable.DecodeString(178, 1587, 19);
		}

		public static string GetString179()
		{
			return StringTable.Cache[179] ?? StringTable.DecodeString(179, 1606, 4);
		}

		public static string GetString180()
		{
			return StringTable.Cache[180] ?? StringTable.DecodeString(180, 1610, 4);
		}

		public static string GetString181()
		{
			return StringTable.Cache[181] ?? StringTable.DecodeString(181, 1614, 15);
		}

		public static string GetString182()
		{
			return StringTable.Cache[182] ?? StringTable.DecodeString(182, 1629, 13);
		}

		public static string GetString183()
		{
			return StringTable.Cache[183] ?? StringTable.DecodeString(183, 1642, 16);
		}

		public static string GetString184()
		{
			return StringTable.Cache[184] ?? StringTable.DecodeString(184, 1658, 5);
		}

		public static string GetString185()
		{
			return StringTable.Cache[185] ?? StringTable.DecodeString(185, 1663, 6);
		}

		public static string GetString186()
		{
			return StringTable.Cache[186] ?? StringTable.DecodeString(186, 1669, 13);
		}

		public static string GetString187()
		{
			return StringTable.Cache[187] ?? StringTable.DecodeString(187, 1682, 11);
		}

		public static string GetString188()
		{
			return StringTable.Cache[188] ?? StringTable.DecodeString(188, 1693, 15);
		}

		/// <summary>
		/// Entries 189 and 190 are back to back: 1708 + 22 = 1730 and 1730 + 19 = 1749, where entry
		/// 191 starts.
		/// </summary>
		public static string GetString189()
		{
			return StringTable.Cache[189] ?? StringTable.DecodeString(189, 1708, 22);
		}

		public static string GetString190()
		{
			return StringTable.Cache[190] ?? StringTable.DecodeString(190, 1730, 19);
		}

		public static string GetString191()
		{
			return StringTable.Cache[191] ?? StringTable.DecodeString(191, 1749, 4);
		}

		public static string GetString192()
		{
			return StringTable.Cache[192] ?? StringTable.DecodeString(192, 1753, 7);
		}

		public static string GetString193()
		{
			return StringTable.Cache[193] ?? StringTable.DecodeString(193, 1760, 7);
		}

		public static string GetString194()
		{
			return StringTable.Cache[194] ?? StringTable.DecodeString(194, 1767, 10);
		}

		/// <summary>
		/// 26 bytes from 1777, ending before 1803, the offset of entry 196.
		/// </summary>
		public static string GetString195()
		{
			return StringTable.Cache[195] ?? StringTable.DecodeString(195, 1777, 26);
		}

		public static string GetString196()
		{
			return StringTable.Cache[196] ?? StringTable.DecodeString(196, 1803, 7);
		}

		/// <summary>
		/// Entry 197 holds bytes 1810 and 1811, and entry 198 follows at 1812.
		/// </summary>
		public static string GetString197()
		{
			return StringTable.Cache[197] ?? StringTable.DecodeString(197, 1810, 2);
		}

		public static string GetString198()
		{
			return StringTable.Cache[198] ?? StringTable.DecodeString(198, 1812, 8);
		}

		public static string GetString199()
		{
			return StringTable.Cache[199] ?? StringTable.DecodeString(199, 1820, 2);
		}

		public static string GetString200()
		{
			return StringTable.Cache[200] ?? StringTable.DecodeString(200, 1822, 7);
		}

		public static string GetString201()
		{
			return StringTable.Cache[201] ?? StringTable.DecodeString(201, 1829, 2);
		}

		public static string GetString202()
		{
			return StringTable.Cache[202] ?? StringTable.DecodeString(202, 1831, 6);
		}

		public static string GetString203()
		{
			return StringTable.Cache[203] ?? StringTable.DecodeString(203, 1837, 5);
		}

		public static string GetString204()
		{
			return StringTable.Cache[204] ?? StringTable.DecodeString(204, 1842, 4);
		}

		public static string GetString205()
		{
			return StringTable.Cache[205] ?? StringTable.DecodeString(205, 1846, 10);
		}

		public static string GetString206()
		{
			return StringTable.Cache[206] ?? StringTable.DecodeString(206, 1856, 12);
		}

		public static string GetString207()
		{
			return StringTable.Cache[207] ?? StringTable.DecodeString(207, 1868, 7);
		}

		public static string GetString208()
		{
			return StringTable.Cache[208] ?? StringTable.DecodeString(208, 1875, 10);
		}

		public static string GetString209()
		{
			return StringTable.Cache[209] ?? StringTable.DecodeString(209, 1885, 4);
		}

		public static string GetString210()
		{
			return StringTable.Cache[210] ?? StringTable.DecodeString(210, 1889, 9);
		}

		public static string GetString211()
		{
			return StringTable.Cache[211] ?? StringTable.DecodeString(211, 1898, 12);
		}

		public static string GetString212()
		{
			return StringTable.Cache[212] ?? StringTable.DecodeString(212, 1910, 8);
		}

		public static string GetString213()
		{
			return StringTable.Cache[213] ?? StringTable.DecodeString(213, 1918, 10);
		}

		public static string GetString214()
		{
			return StringTable.Cache[214] ?? StringTable.DecodeString(214, 1928, 7);
		}

		public static string GetString215()
		{
			return StringTable.Cache[215] ?? StringTable.DecodeString(215, 1935, 11);
		}

		public static string GetString216()
		{
			return StringTable.Cache[216] ?? StringTable.DecodeString(216, 1946, 15);
		}

		public static string GetString217()
		{
			return StringTable.Cache[217] ?? StringTable.DecodeString(217, 1961, 11);
		}

		public static string GetString218()
		{
			return StringTable.Cache[218] ?? StringTable.DecodeString(218, 1972, 15);
		}

		public static string GetString219()
		{
			return StringTable.Cache[219] ?? StringTable.DecodeString(219, 1987, 7);
		}

		public static string GetString220()
		{
			return StringTable.Cache[220] ?? StringTable.DecodeString(220, 1994, 5);
		}

		public static string GetString221()
		{
			return StringTable.Cache[221] ?? StringTable.DecodeString(221, 1999, 9);
		}

		public static string GetString222()
		{
			return StringTable.Cache[222] ?? StringTable.DecodeString(222, 2008, 13);
		}

		public static string GetString223()
		{
			return StringTable.Cache[223] ?? StringTable.DecodeString(223, 2021, 2);
		}

		/// <summary>
		/// 16 bytes from 2023. Entry 225 starts at 2039 = 2023 + 16.
		/// </summary>
		public static string GetString224()
		{
			return StringTable.Cache[224] ?? StringTable.DecodeString(224, 2023, 16);
		}

		public static string GetString225()
		{
			return StringTable.Cache[225] ?? StringTable.DecodeString(225, 2039, 7);
		}

		public static string GetString226()
		{
			return StringTable.Cache[226] ?? StringTable.DecodeString(226, 2046, 4);
		}

		public static string GetString227()
		{
			return StringTable.Cache[227] ?? StringTable.DecodeString(227, 2050, 11);
		}

		public static string GetString228()
		{
			return StringTable.Cache[228] ?? StringTable.DecodeString(228, 2061, 2);
		}

		public static string GetString229()
		{
			return StringTable.Cache[229] ?? StringTable.DecodeString(229, 2063, 10);
		}

		public static string GetString230()
		{
			return StringTable.Cache[230] ?? StringTable.DecodeString(230, 2073, 17);
		}

		public static string GetString231()
		{
			return StringTable.Cache[231] ?? StringTable.DecodeString(231, 2090, 15);
		}

		public static string GetString232()
		{
			return StringTable.Cache[232] ?? StringTable.DecodeString(232, 2105, 5);
		}

		public static string GetString233()
		{
			return StringTable.Cache[233] ?? StringTable.DecodeString(233, 2110, 10);
		}

		public static string GetString234()
		{
			return StringTable.Cache[234] ?? StringTable.DecodeString(234, 2120, 6);
		}

		public static string GetString235()
		{
			return StringTable.Cache[235] ?? StringTable.DecodeString(235, 2126, 8);
		}

		public static string GetString236()
		{
			return StringTable.Cache[236] ?? StringTable.DecodeString(236, 2134, 10);
		}

		public static string GetString237()
		{
			return StringTable.Cache[237] ?? StringTable.DecodeString(237, 2144, 6);
		}

		public static string GetString238()
		{
			return StringTable.Cache[238] ?? StringTable.DecodeString(238, 2150, 9);
		}

		/// <summary>
		/// Single byte at 2159; the same one-byte rule applies as for entry 171. Entry 240 begins
		/// at 2160.
		/// </summary>
		public static string GetString239()
		{
			return StringTable.Cache[239] ?? StringTable.DecodeString(239, 2159, 1);
		}

		public static string GetString240()
		{
			return StringTable.Cache[240] ?? StringTable.DecodeString(240, 2160, 10);
		}

		public static string GetString241()
		{
			return StringTable.Cache[241] ?? StringTable.DecodeString(241, 2170, 12);
		}

		public static string GetString242()
		{
			return StringTable.Cache[242] ?? StringTable.DecodeString(242, 2182, 8);
		}

		public static string GetString243()
		{
			return StringTable.Cache[243] ?? StringTable.DecodeString(243, 2190, 12);
		}

		public static string GetString244()
		{
			return StringTable.Cache[244] ?? StringTable.DecodeString(244, 2202, 6);
		}

		public static string GetString245()
		{
			return StringTable.Cache[245] ?? StringTable.DecodeString(245, 2208, 13);
		}

		public static string GetString246()
		{
			return StringTable.Cache[246] ?? StringTable.DecodeString(246, 2221, 6);
		}

		public static string GetString247()
		{
			return StringTable.Cache[247] ?? StringTable.DecodeString(247, 2227, 6);
		}

		public static string GetString248()
		{
			return StringTable.Cache[248] ?? StringTable.DecodeString(248, 2233, 9);
		}

		public static string GetString249()
		{
			return StringTable.Cache[249] ?? StringTable.DecodeString(249, 2242, 6);
		}

		public static string GetString250()
		{
			return StringTable.Cache[250] ?? StringTable.DecodeString(250, 2248, 10);
		}

		public static string GetString251()
		{
			return StringTable.Cache[251] ?? StringTable.DecodeString(251, 2258, 6);
		}

		public static string GetString252()
		{
			return StringTable.Cache[252] ?? StringTable.DecodeString(252, 2264, 9);
		}

		public static string GetString253()
		{
			return StringTable.Cache[253] ?? StringTable.DecodeString(253, 2273, 3);
		}

		public static string GetString254()
		{
			return StringTable.Cache[254] ?? StringTable.DecodeString(254, 2276, 6);
		}

		public static string GetString255()
		{
			return StringTable.Cache[255] ?? StringTable.DecodeString(255, 2282, 7);
		}

		public static string GetString256()
		{
			return StringTable.Cache[256] ?? StringTable.DecodeString(256, 2289, 8);
		}

		public static string GetString257()
		{
			return StringTable.Cache[257] ?? StringTable.DecodeString(257, 2297, 3);
		}

		public static string GetString258()
		{
			return StringTable.Cache[258] ?? StringTable.DecodeString(258, 2300, 9);
		}

		public static string GetString259()
		{
			return StringTable.Cache[259] ?? StringTable.DecodeString(259, 2309, 3);
		}

		public static string GetString260()
		{
			return StringTable.Cache[260] ?? StringTable.DecodeString(260, 2312, 12);
		}

		public static string GetString261()
		{
			return StringTable.Cache[261] ?? StringTable.DecodeString(261, 2324, 5);
		}

		public static string GetString262()
		{
			return StringTable.Cache[262] ?? StringTable.DecodeString(262, 2329, 10);
		}

		public static string GetString263()
		{
			return StringTable.Cache[263] ?? StringTable.DecodeString(263, 2339, 6);
		}

		public static string GetString264()
		{
			return StringTable.Cache[264] ?? StringTable.DecodeString(264, 2345, 11);
		}

		public static string GetString265()
		{
			return StringTable.Cache[265] ?? StringTable.DecodeString(265, 2356, 5);
		}

		public static string GetString266()
		{
			return StringTable.Cache[266] ?? StringTable.DecodeString(266, 2361, 7);
		}

		public static string GetString267()
		{
			return StringTable.Cache[267] ?? StringTable.DecodeString(267, 2368, 4);
		}

		public static string GetString268()
		{
			return StringTable.Cache[268] ?? StringTable.DecodeString(268, 2372, 8);
		}

		public static string GetString269()
		{
			return StringTable.Cache[269] ?? StringTable.DecodeString(269, 2380, 6);
		}

		public static string GetString270()
		{
			return StringTable.Cache[270] ?? StringTable.DecodeString(270, 2386, 12);
		}

		public static string GetString271()
		{
			return StringTable.Cache[271] ?? StringTable.DecodeString(271, 2398, 9);
		}

		public static string GetString272()
		{
			return StringTable.Cache[272] ?? StringTable.DecodeString(272, 2407, 11);
		}

		public static string GetString273()
		{
			return StringTable.Cache[273] ?? StringTable.DecodeString(273, 2418, 6);
		}

		public static string GetString274()
		{
			return StringTable.Cache[274] ?? StringTable.DecodeString(274, 2424, 11);
		}

		public static string GetString275()
		{
			return StringTable.Cache[275] ?? StringTable.DecodeString(275, 2435, 11);
		}

		public static string GetString276()
		{
			return StringTable.Cache[276] ?? StringTable.DecodeString(276, 2446, 5);
		}

		public static string GetString277()
		{
			return StringTable.Cache[277] ?? StringTable.DecodeString(277, 2451, 11);
		}

		public static string GetString278()
		{
			return StringTable.Cache[278] ?? StringTable.DecodeString(278, 2462, 5);
		}

		public static string GetString279()
		{
			return StringTable.Cache[279] ?? StringTable.DecodeString(279, 2467, 9);
		}

		public static string GetString280()
		{
			return StringTable.Cache[280] ?? StringTable.DecodeString(280, 2476, 5);
		}

		public static string GetString281()
		{
			return StringTable.Cache[281] ?? StringTable.DecodeString(281, 2481, 11);
		}

		public static string GetString282()
		{
			return StringTable.Cache[282] ?? StringTable.DecodeString(282, 2492, 8);
		}

		public static string GetString283()
		{
			return StringTable.Cache[283] ?? StringTable.DecodeString(283, 2500, 7);
		}

		public static string GetString284()
		{
			return StringTable.Cache[284] ?? StringTable.DecodeString(284, 2507, 7);
		}

		public static string GetString285()
		{
			return StringTable.Cache[285] ?? StringTable.DecodeString(285, 2514, 9);
		}

		public static string GetString286()
		{
			return StringTable.Cache[286] ?? StringTable.DecodeString(286, 2523, 8);
		}

		public static string GetString287()
		{
			return StringTable.Cache[287] ?? StringTable.DecodeString(287, 2531, 6);
		}

		/// <summary>
		/// 17 bytes from 2537, running up to 2553, with entry 289 at 2554.
		/// </summary>
		public static string GetString288()
		{
			return StringTable.Cache[288] ?? StringTable.DecodeString(288, 2537, 17);
		}

		public static string GetString289()
		{
			return StringTable.Cache[289] ?? StringTable.DecodeString(289, 2554, 5);
		}

		public static string GetString290()
		{
			return StringTable.Cache[290] ?? StringTable.DecodeString(290, 2559, 5);
		}

		public static string GetString291()
		{
			return StringTable.Cache[291] ?? StringTable.DecodeString(291, 2564, 6);
		}

		public static string GetString292()
		{
			return StringTable.Cache[292] ?? StringTable.DecodeString(292, 2570, 4);
		}

		public static string GetString293()
		{
			return StringTable.Cache[293] ?? StringTable.DecodeString(293, 2574, 9);
		}

		public static string GetString294()
		{
			return StringTable.Cache[294] ?? StringTable.DecodeString(294, 2583, 10);
		}

		public static string GetString295()
		{
			return StringTable.Cache[295] ?? StringTable.DecodeString(295, 2593, 13);
		}

		public static string GetString296()
		{
			return StringTable.Cache[296] ?? StringTable.DecodeString(296, 2606, 10);
		}

		public static string GetString297()
		{
			return StringTable.Cache[297] ?? StringTable.DecodeString(297, 2616, 15);
		}

		public static string GetString298()
		{
			return StringTable.Cache[298] ?? StringTable.DecodeString(298, 2631, 9);
		}

		/// <summary>
		/// Entries 299 and 300 hold 19 and 21 bytes: 2640 + 19 = 2659 and 2659 + 21 = 2680.
		/// </summary>
		public static string GetString299()
		{
			return StringTable.Cache[299] ?? StringTable.DecodeString(299, 2640, 19);
		}

		public static string GetString300()
		{
			return StringTable.Cache[300] ?? StringTable.DecodeString(300, 2659, 21);
		}

		public static string GetString301()
		{
			return StringTable.Cache[301] ?? StringTable.DecodeString(301, 2680, 4);
		}

		public static string GetString302()
		{
			return StringTable.Cache[302] ?? StringTable.DecodeString(302, 2684, 10);
		}

		public static string GetString303()
		{
			return StringTable.Cache[303] ?? StringTable.DecodeString(303, 2694, 9);
		}

		public static string GetString304()
		{
			return StringTable.Cache[304] ?? StringTable.DecodeString(304, 2703, 7);
		}

		public static string GetString305()
		{
			return StringTable.Cache[305] ?? StringTable.DecodeString(305, 2710, 8);
		}

		public static string GetString306()
		{
			return StringTable.Cache[306] ?? StringTable.DecodeString(306, 2718, 4);
		}

		public static string GetString307()
		{
			return StringTable.Cache[307] ?? StringTable.DecodeString(307, 2722, 5);
		}

		public static string GetString308()
		{
			return StringTable.Cache[308] ?? StringTable.DecodeString(308, 2727, 13);
		}

		public static string GetString309()
		{
			return StringTable.Cache[309] ?? StringTable.DecodeString(309, 2740, 3);
		}

		public static string GetString310()
		{
			return StringTable.Cache[310] ?? StringTable.DecodeString(310, 2743, 7);
		}

		public static string GetString311()
		{
			return StringTable.Cache[311] ?? StringTable.DecodeString(311, 2750, 3);
		}

		public static string GetString312()
		{
			return StringTable.Cache[312] ?? StringTable.DecodeString(312, 2753, 6);
		}

		public static string GetString313()
		{
			return StringTable.Cache[313] ?? StringTable.DecodeString(313, 2759, 18);
		}

		public static string GetString314()
		{
			return StringTable.Cache[314] ?? StringTable.DecodeString(314, 2777, 7);
		}

		public static string GetString315()
		{
			return StringTable.Cache[315] ?? StringTable.DecodeString(315, 2784, 10);
		}

		/// <summary>
		/// 35 bytes from 2794. Entry 317 starts at 2829 = 2794 + 35.
		/// </summary>
		public static string GetString316()
		{
			return StringTable.Cache[316] ?? StringTable.DecodeString(316, 2794, 35);
		}

		/// <summary>
		/// 53 bytes from 2829, ending at 2881. A span this long produces a string of between 53
		/// characters (all single-byte) and about a quarter of that (all four-byte sequences).
		/// </summary>
		public static string GetString317()
		{
			return StringTable.Cache[317] ?? StringTable.DecodeString(317, 2829, 53);
		}

		/// <summary>
		/// One byte at 2882, directly after entry 317. Entry 319 starts at 2883.
		/// </summary>
		public static string GetString318()
		{
			return StringTable.Cache[318] ?? StringTable.DecodeString(318, 2882, 1);
		}

		public static string GetString319()
		{
			return StringTable.Cache[319] ?? StringTable.DecodeString(319, 2883, 8);
		}

		public static string GetString320()
		{
			return StringTable.Cache[320] ?? StringTable.DecodeString(320, 2891, 4);
		}

		public static string GetString321()
		{
			return StringTable.Cache[321] ?? StringTable.DecodeString(321, 2895, 12);
		}

		public static string GetString322()
		{
			return StringTable.Cache[322] ?? StringTable.DecodeString(322, 2907, 8);
		}

		/// <summary>
		/// One byte at 2915, with entry 324 at 2916.
		/// </summary>
		public static string GetString323()
		{
			return StringTable.Cache[323] ?? StringTable.DecodeString(323, 2915, 1);
		}

		public static string GetString324()
		{
			return StringTable.Cache[324] ?? StringTable.DecodeString(324, 2916, 5);
		}

		public static string GetString325()
		{
			return StringTable.Cache[325] ?? StringTable.DecodeString(325, 2921, 5);
		}

		/// <summary>
		/// 24 bytes from 2926; entry 327 starts at 2950.
		/// </summary>
		public static string GetString326()
		{
			return StringTable.Cache[326] ?? StringTable.DecodeString(326, 2926, 24);
		}

		public static string GetString327()
		{
			return StringTable.Cache[327] ?? StringTable.DecodeString(327, 2950, 2);
		}

		public static string GetString328()
		{
			return StringTable.Cache[328] ?? StringTable.DecodeString(328, 2952, 7);
		}

		public static string GetString329()
		{
			return StringTable.Cache[329] ?? StringTable.DecodeString(329, 2959, 6);
		}

		public static string GetString330()
		{
			return StringTable.Cache[330] ?? StringTable.DecodeString(330, 2965, 2);
		}

		/// <summary>
		/// The largest entry: 368 bytes from 2967 to 3334, and entry 332 starts at 3335 = 2967 +
		/// 368. Because the result is cached, this span is decoded at most once per filled slot
		/// however often it is requested.
		/// </summary>
		public static string GetString331()
		{
			return StringTable.Cache[331] ?? StringTable.DecodeString(331, 2967, 368);
		}

		public static string GetString332()
		{
			return StringTable.Cache[332] ?? StringTable.DecodeString(332, 3335, 13);
		}

		public static string GetString333()
		{
			return StringTable.Cache[333] ?? StringTable.DecodeString(333, 3348, 2);
		}

		public static string GetString334()
		{
			return StringTable.Cache[334] ?? StringTable.DecodeString(334, 3350, 13);
		}

		public static string GetString335()
		{
			return StringTable.Cache[335] ?? StringTable.DecodeString(335, 3363, 8);
		}

		public static string GetString336()
		{
			return StringTable.Cache[336] ?? StringTable.DecodeString(336, 3371, 8);
		}

		public static string GetString337()
		{
			return StringTable.Cache[337] ?? StringTable.DecodeString(337, 3379, 10);
		}

		public static string GetString338()
		{
			return StringTable.Cache[338] ?? StringTable.DecodeString(338, 3389, 11);
		}

		/// <summary>
		/// Entry 339 covers 4 bytes, 3400 through 3403, and entry 340 starts at 3404.
		/// </summary>
		public static string GetString339()
		{
			return StringTable.Cache[339] ?? StringTable.DecodeString(339, 3400, 4);
		}

		public static string GetString340()
		{
			return StringTable.Cache[340] ?? StringTable.DecodeString(340, 3404, 12);
		}

		public static string GetString341()
		{
			return StringTable.Cache[341] ?? StringTable.DecodeString(341, 3416, 5);
		}

		public static string GetString342()
		{
			return StringTable.Cache[342] ?? StringTable.DecodeString(342, 3421, 9);
		}

		public static string GetString343()
		{
			return StringTable.Cache[343] ?? StringTable.DecodeString(343, 3430, 5);
		}

		public static string GetString344()
		{
			return StringTable.Cache[344] ?? StringTable.DecodeString(344, 3435, 8);
		}

		public static string GetString345()
		{
			return StringTable.Cache[345] ?? StringTable.DecodeString(345, 3443, 9);
		}

		public static string GetString346()
		{
			return StringTable.Cache[346] ?? StringTable.DecodeString(346, 3452, 13);
		}

		public static string GetString347()
		{
			return StringTable.Cache[347] ?? StringTable.DecodeString(347, 3465, 8);
		}

		public static string GetString348()
		{
			return StringTable.Cache[348] ?? StringTable.DecodeString(348, 3473, 11);
		}

		public static string GetString349()
		{
			return StringTable.Cache[349] ?? StringTable.DecodeString(349, 3484, 5);
		}

		public static string GetString350()
		{
			return StringTable.Cache[350] ?? StringTable.DecodeString(350, 3489, 11);
		}

		public static string GetString351()
		{
			return StringTable.Cache[351] ?? StringTable.DecodeString(351, 3500, 10);
		}

		public static string GetString352()
		{
			return StringTable.Cache[352] ?? StringTable.DecodeString(352, 3510, 8);
		}

		/// <summary>
		/// 3 bytes from 3518. Entry 354 starts at 3521.
		/// </summary>
		public static string GetString353()
		{
			return StringTable.Cache[353] ?? StringTable.DecodeString(353, 3518, 3);
		}

		public static string GetString354()
		{
			return StringTable.Cache[354] ?? StringTable.DecodeString(354, 3521, 8);
		}

		/// <summary>
		/// The final entry: 11 bytes from 3529, ending at 3539. That makes 3540 the smallest
		/// Utf8Data length that lets every getter succeed. This getter also uses the highest Cache
		/// index, 355, which sets the 356-slot minimum.
		/// </summary>
		public static string GetString355()
		{
			return StringTable.Cache[355] ?? StringTable.DecodeString(355, 3529, 11);
		}

		/// <summary>
		/// Holds the encoded text of every entry back to back, with no separators or terminators.
		/// Only the offset and length inside each getter mark where an entry ends. Neither
		/// DecodeString nor any getter assigns it, and it must be set before the first call.
		/// Changing the byte length of one entry moves every later entry, so all following offsets
		/// would have to change with it.
		/// </summary>
		internal static byte[] Utf8Data;

		/// <summary>
		/// One slot per getter, indexed by the getter's number from 0 to 355, so it needs at least
		/// 356 elements. A null slot means the entry has not been decoded yet. Each getter writes
		/// only the slot it reads, and nothing here ever clears a slot. Replacing the array or
		/// setting a slot back to null makes the next call decode that entry again.
		/// </summary>
		internal static string[] Cache;
	}
}
