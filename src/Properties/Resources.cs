using System.IO;

namespace BGMPlayer.Properties
{
    // BGMPlayer.csproj で埋め込んだリソースを読む
    internal static class Resources
    {
        internal static byte[] libzplay { get { return Read("libzplay"); } }

        internal static byte[] bgm { get { return Read("bgm"); } }

        private static byte[] Read(string name)
        {
            using (Stream s = typeof(Resources).Assembly.GetManifestResourceStream(name))
            using (MemoryStream m = new MemoryStream())
            {
                s.CopyTo(m);
                return m.ToArray();
            }
        }
    }
}
