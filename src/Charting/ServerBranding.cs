using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Web.Script.Serialization;
using App;
using ZalvaRa.Terminal;

namespace Charting
{
    /// <summary>
    /// A server's look: title, company, web address, phone and logo. The server sends them with
    /// its info after sign-in (keys "title", "company", "web", "phone", "logo" = base64 image);
    /// they are kept in the settings folder per server (Url + Tenant), so the login form shows the
    /// server's logo before the next sign-in. A server without branding gets the product's own.
    /// </summary>
    public class ServerBranding
    {
        public string Title = string.Empty;
        /// <summary>Company name.</summary>
        public string Company = string.Empty;
        /// <summary>Web address.</summary>
        public string Website = string.Empty;
        /// <summary>Phone number.</summary>
        public string Phone = string.Empty;
        public Bitmap LogoImage;
        private string cacheKey;

        public static ServerBranding Load(TSunucu server)
        {
            var branding = new ServerBranding { Company = server.Kurum, cacheKey = server.Url + "|" + server.Tenant };
            try
            {
                string file = branding.CacheFile();
                if (File.Exists(file)) branding.Apply(new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(File.ReadAllText(file)));
            }
            catch (Exception) { }
            return branding;
        }

        /// <summary>Takes the branding the server sent with its info and keeps it for the next start.</summary>
        public void ApplyServerData(Dictionary<string, object> info, ApiClient client)
        {
            if (info == null) return;
            var kept = new Dictionary<string, object>();
            foreach (string key in new[] { "title", "company", "web", "phone", "logo" })
                if (JsonHelper.HasKey(info, key)) kept[key] = JsonHelper.GetString(info, key);
            Apply(kept);
            if (cacheKey == null || kept.Count == 0) return;
            Directory.CreateDirectory(Path.GetDirectoryName(CacheFile()));
            File.WriteAllText(CacheFile(), new JavaScriptSerializer().Serialize(kept));
        }

        private void Apply(Dictionary<string, object> data)
        {
            if (JsonHelper.HasKey(data, "title")) Title = JsonHelper.GetString(data, "title");
            if (JsonHelper.HasKey(data, "company")) Company = JsonHelper.GetString(data, "company");
            if (JsonHelper.HasKey(data, "web")) Website = JsonHelper.GetString(data, "web");
            if (JsonHelper.HasKey(data, "phone")) Phone = JsonHelper.GetString(data, "phone");
            string logo = JsonHelper.GetString(data, "logo");
            if (logo.Length > 0)
                using (var stream = new MemoryStream(Convert.FromBase64String(logo)))
                    LogoImage = new Bitmap(stream);
        }

        private string CacheFile()
        {
            using (var sha = SHA1.Create())
                return Path.Combine(TAyar.Klasor, "branding", BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(cacheKey))).Replace("-", "") + ".json");
        }

        public bool HasCustomTitle()
        {
            return !string.IsNullOrEmpty(Title);
        }

        /// <summary>The server's logo, else the product's own.</summary>
        public Image GetLogo()
        {
            return LogoImage ?? LoadDefaultLogo();
        }

        /// <summary>An icon of the logo at the given size, or null when the server has no logo.</summary>
        public Icon CreateIcon(int size)
        {
            if (LogoImage == null) return null;
            using (var bitmap = new Bitmap(LogoImage, size, size))
                return Icon.FromHandle(bitmap.GetHicon());
        }

        /// <summary>The product's logo: a rising price line on a blue tile.</summary>
        public static Image LoadDefaultLogo()
        {
            var bitmap = new Bitmap(96, 96);
            using (Graphics g = Graphics.FromImage(bitmap))
            using (var tile = new SolidBrush(IconFactory.PrimaryColor))
            using (var line = new Pen(Color.White, 8) { LineJoin = LineJoin.Round, StartCap = LineCap.Round, EndCap = LineCap.Round })
            {
                g.SmoothingMode = SmoothingMode.AntiAlias;
                g.FillRectangle(tile, 0, 0, 96, 96);
                g.DrawLines(line, new[] { new Point(16, 70), new Point(38, 48), new Point(54, 60), new Point(80, 26) });
            }
            return bitmap;
        }
    }
}
