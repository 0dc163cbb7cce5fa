using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace FMRadio.Core
{
    /// <summary>
    /// Window message constants, style bits and native declarations from user32, kernel32 and
    /// shell32 for the forms.
    /// </summary>
    public class Win32Helper
    {
        //Windows 消息定义        
        public const int WS_MINIMIZEBOX = 0x20000;
        /// <summary>
        /// Window style bits, combined with bitwise OR.
        /// </summary>
        public const int WS_MAXIMIZEBOX = 0x10000;
        public const int WS_SYSMENU = 0x80000;

        /// <summary>
        /// Application-defined messages start at WM_USER. Values from here up to 0x7FFF are free
        /// for private use within a window class.
        /// </summary>
        public const int WM_USER = 0x0400;
        /// <summary>
        /// The system uses the low four bits of the SC_ code in wParam, so compare wParam &amp;
        /// 0xFFF0 against SC_MOVE or SC_MAXIMIZE.
        /// </summary>
        public const int WM_SYSCOMMAND = 0x0112;
        public const int SC_MOVE = 0xF010;
        public const int SC_MAXIMIZE = 0xF030;
        /// <summary>
        /// Sending this with HT_CAPTION after ReleaseCapture makes Windows treat a click as on the
        /// title bar and start a window drag.
        /// </summary>
        public const int WM_NCLBUTTONDOWN = 0xA1;
        /// <summary>
        /// Answering HT_CAPTION instead of HT_CLIENT to this message makes that point behave as the
        /// title bar.
        /// </summary>
        public const int WM_NCHITTEST = 0x0084;

        public const int HT_CAPTION = 0x0002;
        public const int HT_CLIENT = 0x0001;

        public const int WM_CLOSE = 0x0010;

        /// <summary>
        /// WM_USER + 555 = 1579 (0x062B), inside the private range. Sender and receiving window must
        /// use the same value.
        /// </summary>
        public const int WM_USER_UPDATE_WORDLIST = WM_USER + 555;

        //ShowWindow Api定义参数
        /// <summary>
        /// 隐藏窗口
        /// </summary>
        public const int SW_HIDE = 0;
        /// <summary>
        /// 用原来的大小和位置显示一个窗口，同时令其进入活动状态。。
        /// </summary>
        public const int SW_SHOWNORMAL = 1;
        /// <summary>
        /// 和SW_NORMAL相同
        /// </summary>
        public const int SW_NORMAL = 1;
        /// <summary>
        /// 激活窗口并将其最小化
        /// </summary>
        public const int SW_SHOWMINIMIZED = 2;
        /// <summary>
        /// 激活窗口并将其最大化
        /// </summary>
        public const int SW_SHOWMAXIMIZED = 3;
        /// <summary>
        /// 激活窗口并将其最大化
        /// </summary>
        public const int SW_MAXIMIZE = 3;
        /// <summary>
        /// 用最近的大小和位置显示一个窗口，同的不激活。
        /// </summary>
        public const int SW_SHOWNOACTIVATE = 4;
        /// <summary>
        /// 用当前的大小和位置显示一个窗口，同时令其进入活动状态。。
        /// </summary>
        public const int SW_SHOW = 5;
        /// <summary>
        /// 最小化窗口并激活其他窗口。
        /// </summary>
        public const int SW_MINIMIZE = 6;
        /// <summary>
        /// 最小化一个窗口，同时不激活窗口。
        /// </summary>
        public const int SW_SHOWMINNOACTIVE = 7;
        /// <summary>
        /// 用当前的大小和位置显示一个窗口，不激活。
        /// </summary>
        public const int SW_SHOWNA = 8;
        /// <summary>
        /// 用原来的大小和位置显示一个窗口，同时令其进入活动状态。
        /// </summary>
        public const int SW_RESTORE = 9;
        public const int SW_SHOWDEFAULT = 10;
        public const int SW_FORCEMINIMIZE = 11;
        /// <summary>
        /// SW_MAX equals the largest command, SW_FORCEMINIMIZE, which is 11.
        /// </summary>
        public const int SW_MAX = 11;

        //Dll引用定义

        /// <summary>
        /// 该函数将指定的一个线程的输入处理机制连接到（或者取消连接到）另一个线程的输入处理机制。因此，这两个线程可以视为是相互连接到了一起。系统的正常行为是：线程拥有自已的输入处理机制，并且独立于其它输入处理机制而运行。此函数是将线程的输入状态聚集起来而实现它们的连接。线程一旦连接，将共享键盘状态（诸如 开/关状态，键盘状态表的每个键的状态位设置），鼠标捕获、输入焦点和激活状态。当连接被取消之后，这些属性将互相独立。
        /// </summary>
        /// <param name="idAttach">将要连接idAttachTo的线程的ID</param>
        /// <param name="idAttachTo">将要连接到idAttach的线程的ID</param>
        /// <param name="fAttach">是TRUE时要进行连接，否则为FALSE</param>
        [DllImport("user32.dll")]
        public static extern bool AttachThreadInput(uint idAttach, uint idAttachTo, bool fAttach);

        /// <summary>
        /// 将创建指定窗口的进程ID复制到 ProcessId 指向的内存，函数返回创建指定窗口的线程的线程ID
        /// </summary>
        /// <param name="hWnd">要检查的句柄</param>
        /// <param name="ProcessId">进程ID将被设置到此指针上</param>
        /// <returns>创建指定窗口的线程的线程ID</returns>
        [DllImport("user32.dll")]
        public static extern uint GetWindowThreadProcessId(IntPtr hWnd, IntPtr ProcessId);
        /// <summary>
        /// 取得本线程唯一的ID
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern uint GetCurrentThreadId();
        /// <summary>
        /// 取得当前活动窗口
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr GetForegroundWindow();
        /// <summary>
        /// 启用指定的窗口
        /// </summary>
        [DllImport("User32.dll")]
        public static extern int SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// 释放鼠标
        /// </summary>
        [DllImport("User32.dll")]
        public static extern bool ReleaseCapture();

        /// <summary>
        /// SendMessage blocks until the target window has processed the message.
        /// </summary>
        [DllImport("User32.dll")]
        public static extern bool SendMessage(IntPtr hwnd, int wMsg, int wParam, int lParam);

        /// <summary>
        /// PostMessage only queues the message and returns at once. It returns false if the message
        /// could not be posted.
        /// </summary>
        [DllImport("User32.dll")]
        public static extern bool PostMessage(IntPtr hwnd, int wMsg, int wParam, int lParam);

        /// <summary>
        /// 设置指定窗体的显示状态
        /// </summary>
        /// <param name="hwnd">指定窗体的句柄</param>
        /// <param name="nCmdShow">采用上述几个参数</param>
        [DllImport("User32.dll")]
        public static extern bool ShowWindow(IntPtr hwnd, int nCmdShow);

        /// <summary>
        /// 找到指定的窗体资源
        /// </summary>
        /// <param name="lpClassName">窗体类名，可为NULL</param>
        /// <param name="lpWindowName">窗体名称</param>
        /// <returns>返回找到窗体的句柄</returns>
        [DllImport("User32.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        /// <summary>
        /// 显示文件
        /// </summary>
        [DllImport("shell32.dll")]
        public static extern IntPtr ShellExecute(IntPtr hwnd, string lpOperation, string lpFile, string lpParameters, string lpDirectory, int nShowCmd);

    }
}
