using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace BGMPlayer
{
    internal static class Program
    {
        private static System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
        private static uint TH32CS_SNAPPROCESS = 0x00000002;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct PROCESSENTRY32
        {
            public uint dwSize;
            public uint cntUsage;
            public uint th32ProcessID;
            public IntPtr th32DefaultHeapID;
            public uint th32ModuleID;
            public uint cntThreads;
            public uint th32ParentProcessID;
            public int pcPriClassBase;
            public uint dwFlags;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szExeFile;
        }

        /// <summary>
        /// CreateToolhelp32Snapshot
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        static extern IntPtr CreateToolhelp32Snapshot(uint dwFlags, uint th32ProcessID);

        [DllImport("kernel32.dll")]
        static extern bool Process32First(IntPtr hSnapshot, ref PROCESSENTRY32 lppe);

        [DllImport("kernel32.dll")]
        static extern bool Process32Next(IntPtr hSnapshot, ref PROCESSENTRY32 lppe);

        [STAThread]
        static void Main()
        {
            EndProcess();

            timer.Interval = 1000; // ミリ秒単位でタイマーの間隔を設定する
            timer.Tick += new EventHandler(timer_Tick);
            timer.Start();

            // パスを取得して、DLLファイルを作成する
            string dir = Application.StartupPath;
            ExtractDLL(dir);

            // 同様
            ExtractMusic(dir);

            // libZPlayを初期化
            libZPlay.ZPlay player = new libZPlay.ZPlay();

            // ファイルの読み込みに失敗したならば、
            if (player.OpenFile(dir + "\\bgm.mp3", libZPlay.TStreamFormat.sfAutodetect) == false)
            {
                //プログラムを終了する
                Environment.Exit(0);
            }

            // 再生を開始する
            player.StartPlayback();

            // メッセージサイクル開始
            Application.Run();
        }

        private static void timer_Tick(object sender, EventArgs e)
        {
            // ランチャーの終了
            Process parent = GetParentProcess();
            if (parent == null || parent.HasExited) Environment.Exit(0); // プロセス終了
        }

        private static void EndProcess()
        {
            try
            {
                int pid = Process.GetCurrentProcess().Id;
                string exe = Path.GetFileName(Application.ExecutablePath);
                IntPtr hSnapshot = CreateToolhelp32Snapshot(TH32CS_SNAPPROCESS, 0);

                if (hSnapshot == IntPtr.Zero) return;

                PROCESSENTRY32 pe32 = new PROCESSENTRY32()
                {
                    dwSize = (uint)Marshal.SizeOf(typeof(PROCESSENTRY32))
                };

                if (!Process32First(hSnapshot, ref pe32)) return;

                do
                {
                    // 同じプログラムの他のプロセスを終了させて、終了を待つ
                    if (pid != pe32.th32ProcessID && string.Equals(pe32.szExeFile, exe, StringComparison.OrdinalIgnoreCase))
                    {
                        Process other = Process.GetProcessById((int)pe32.th32ProcessID);
                        other.Kill();
                        other.WaitForExit();
                    }
                } while (Process32Next(hSnapshot, ref pe32));
            }
            catch (Exception)
            {
                Environment.Exit(0);
            }
        }

        private static void ExtractDLL(string p)
        {
            try
            {
                File.WriteAllBytes(p + "\\libzplay.dll", Properties.Resources.libzplay);
            }
            catch (Exception)
            {
                Environment.Exit(0);
            }
        }

        private static void ExtractMusic(string p)
        {
            try
            {
                File.WriteAllBytes(p + "\\bgm.mp3", Properties.Resources.bgm);
            }
            catch (Exception)
            {
                Environment.Exit(0);
            }
        }

        private static void RemoveDLL(string p)
        {
            if (!File.Exists(p + "\\libzplay.dll")) File.WriteAllBytes(p + "\\libzplay.dll", Properties.Resources.libzplay);
        }

        private static void RemoveMusic(string p)
        {
            if (!File.Exists(p + "\\bgm.mp3")) File.WriteAllBytes(p + "\\bgm.mp3", Properties.Resources.bgm);
        }

        private static Process GetParentProcess()
        {
            try
            {
                int parentId = 0;
                int pid = Process.GetCurrentProcess().Id;
                IntPtr hSnapshot = CreateToolhelp32Snapshot(TH32CS_SNAPPROCESS, 0);

                if (hSnapshot == IntPtr.Zero) return null;

                PROCESSENTRY32 pe32 = new PROCESSENTRY32()
                {
                    dwSize = (uint)Marshal.SizeOf(typeof(PROCESSENTRY32))
                };

                if (!Process32First(hSnapshot, ref pe32)) return null;

                do
                {
                    if (pid == pe32.th32ProcessID) parentId = (int)pe32.th32ParentProcessID;
                } while (parentId == 0 && Process32Next(hSnapshot, ref pe32));

                if (parentId > 0) return Process.GetProcessById(parentId);
            }
            catch (Exception)
            {
                Environment.Exit(0);
            }

            return null;
        }
    }
}
