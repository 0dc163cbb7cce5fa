using System;
using System.IO;
using System.Reflection;

namespace FMRadio.Core
{
    /// <summary>
    /// 存储路径助手
    /// </summary>
    public class IOUtility
    {
        /// <summary>
        /// 声音站的应用程序存储路径
        /// 如果在Windows平台下，返回应用程序存储在AppData/Roaming下的路径
        /// </summary>
        public static string AppDataDir
        {
            get
            {
                // Per-user roaming AppData folder plus FenmeBex. The folder is not created here.
                return Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "FenmeBex");
            }
        }

        /// <summary>
        /// exe文件存储目录
        /// </summary>
        public static string ExeDir
        {
            get
            {
                // Folder of the process's executable, which can differ from the assembly folder
                // that FenmeBexDir starts from.
                return System.Windows.Forms.Application.StartupPath;
            }
        }

        /// <summary>
        /// 主程序目录
        /// </summary>
        public static string FenmeBexDir
        {
            get
            {
                // Walks up from this assembly's folder one level per pass until a folder holds
                // FenmeBex.exe. Returns null if the drive root is reached or any path call throws.
                try
                {
                    // 获取当前程序集的路径       
                    string assemblyFile = Assembly.GetExecutingAssembly().Location;
                    // 获取当前程序集的目录            
                    string exeDir = Path.GetDirectoryName(assemblyFile);
                    // 获取完整路径                 
                    string FenmeBexDir = Path.GetFullPath(exeDir);
                    int deepNum = 0;

                    // 一直向上层进行搜索
                    string temp = "";
                    while (true)
                    {
                        temp = "";
                        // 根据向上层进行搜索的深度运行类似于..\..\..\这样的语句
                        for (int i = 0; i < deepNum; i++)
                        {
                            temp += "..\\";
                        }
                        // 获取最终的FenmeBexDir路径
                        FenmeBexDir = Path.GetFullPath(exeDir + temp);
                        // Only the presence of FenmeBex.exe counts; the first match found going
                        // upward wins.
                        if (File.Exists(Path.Combine(FenmeBexDir, "FenmeBex.exe")))
                        {
                            return FenmeBexDir;
                        }
                        // 错误防止，如果已经搜寻到了最顶层的根目录还搜不到，说明出错了
                        // 这种情况几乎不可能发生，但是万一发生了就可以跳出死循环了
                        else if (FenmeBexDir == Path.GetPathRoot(FenmeBexDir))
                        {
                            throw new Exception("reach root path when searching the main program!");
                        }
                        else
                        {
                            deepNum += 1;
                        }
                    }
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }
    }
}
