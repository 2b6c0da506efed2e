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
            Stream s = typeof(Resources).Assembly.GetManifestResourceStream(name);
            return new BinaryReader(s).ReadBytes((int)s.Length);
        }
    }
}
