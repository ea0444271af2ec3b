/*
 * Stores the main window's position, size, maximized flag and splitter distance, and checks
 * whether a stored position is still visible on the connected screens.
 */
using System.Drawing;
using System.Windows.Forms;

namespace SQLBeauty.App.Settings
{
    public sealed class WindowState
    {
        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public bool IsMaximized { get; set; }
        public int SplitterDistance { get; set; }

        public WindowState()
        {
            // X and Y both at -1 mean no position has been saved; IsOnAnyScreen treats this as not
            // on any screen.
            X = -1;
            Y = -1;
            Width = 1200;
            Height = 800;
            IsMaximized = false;
            SplitterDistance = 600;
        }

        public static WindowState CreateDefault() => new WindowState();

        /// <summary>
        /// 保存された座標が、いま接続されているどれかの画面に入るかを判定する。
        /// 別モニタで使っていた座標をそのまま使うと、ウィンドウが画面外に出て
        /// 操作不能になるため、入らない場合は既定位置に戻すのに使う。
        /// </summary>
        public bool IsOnAnyScreen()
        {
            if (X == -1 && Y == -1)
            {
                return false;
            }

            Rectangle window = new Rectangle(X, Y, Width, Height);
            foreach (Screen screen in Screen.AllScreens)
            {
                // Any overlap with a working area counts. Example: a 1200×800 window at (3000,
                // 100) with a single screen whose working area is 1920×1040 at the origin has no
                // overlap, so the result is false.
                if (screen.WorkingArea.IntersectsWith(window))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
