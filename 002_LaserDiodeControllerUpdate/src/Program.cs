/*
 * Replaces an executable with a newer copy and then launches it. Given exactly two paths, it waits
 * three seconds, clears a read-only flag on the old file, deletes it, moves the new file onto the
 * old path and starts the result. Each helper catches its own exceptions and only prints a
 * message, so later steps still run after an earlier one fails.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace Laser_Diode_Controller_Update
{
    class Program
    {
        static void Main(string[] args)
        {
            Console.WriteLine("当前程序版本: V0.0.1");
            // With any other argument count the program prints its version and exits without
            // touching any file.
            if (args.Length == 2)
            {
                var oldApp = args[0];
                var newApp = args[1];

                // The delay is fixed; if the old file is still locked when it ends, File.Delete
                // throws and DeleteFile only reports the failure.
                Task.Delay(3000).Wait();// 等待旧软件关闭

                FileAttributes attributes = File.GetAttributes(oldApp);
                if ((attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                {
                    Console.WriteLine("文件为只读属性！");
                    // File.Delete throws on a read-only file, so the flag is cleared before the
                    // delete.
                    File.SetAttributes(oldApp, attributes & ~FileAttributes.ReadOnly);
                }

                DeleteFile(oldApp);
                // File.Move throws if the destination exists, so this move succeeds only after the
                // delete has removed the old file.
                RenameFile(newApp, oldApp);
                StartFile(oldApp);
            }
        }

        static void DeleteFile(string filePath)
        {
            try
            {
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                    Console.WriteLine($"{filePath} 删除成功！");
                }
                else
                {
                    Console.WriteLine($"{filePath} 不存在！");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"{filePath} 删除失败：{ex.Message}");
            }
        }

        static void RenameFile(string oldFilePath, string newFilePath)
        {
            try
            {
                if (File.Exists(oldFilePath))
                {
                    File.Move(oldFilePath, newFilePath);
                    Console.WriteLine($" {oldFilePath} 重命名为 {newFilePath}");
                }
                else
                {
                    Console.WriteLine($"{oldFilePath} 不存在！");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"{oldFilePath} 重命名失败：{ex.Message}");
            }
        }

        static void StartFile(string filePath)
        {
            try
            {
                if (File.Exists(filePath))
                {
                    Process.Start(filePath);
                    Console.WriteLine($"{filePath} 启动成功");
                }
                else
                {
                    Console.WriteLine($"{filePath} 不存在！");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"{filePath} 启动失败：{ex.Message}");
            }
        }
    }
}
