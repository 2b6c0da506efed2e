// libZPlay の代わり (スタブ): サウンドカードがないので、再生するファイルの名前を表示する
using System;
using System.IO;

namespace libZPlay
{
    public enum TStreamFormat
    {
        sfAutodetect
    }

    public class ZPlay
    {
        private string file;

        public bool OpenFile(string fileName, TStreamFormat format)
        {
            byte[] h = new byte[3];
            try
            {
                using (FileStream s = File.OpenRead(fileName)) s.Read(h, 0, 3);
            }
            catch (Exception)
            {
                return false;
            }

            // ID3 タグか MPEG フレームの同期があれば MP3
            file = (h[0] == 'I' && h[1] == 'D' && h[2] == '3') || (h[0] == 0xFF && (h[1] & 0xE0) == 0xE0) ? fileName : null;
            return file != null;
        }

        public bool StartPlayback()
        {
            if (file == null) return false;
            Console.WriteLine("playing " + file);
            return true;
        }
    }
}
