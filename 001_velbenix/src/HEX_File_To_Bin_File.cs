/*
 * Reads an Intel HEX text file into a byte buffer supplied by the caller. It returns the count of
 * data bytes stored and sets the start address from the first stored record. Parsing stops at the
 * end-of-file record. A line that does not start with a colon, including a blank line, makes it
 * return 0. Any exception is shown in a message box and also gives 0.
 */
using System;
using System.IO;
using System.Windows;

namespace velbenix
{
    public static class HEX_File_To_Bin_File
    {
        /// <summary>
        /// The buffer must already hold the whole image, because an overrun throws inside the try
        /// and yields 0. startAddr is written only when a record is stored.
        /// </summary>
        public static uint Hex_To_Bin(string filePath, ref byte[] buffer, ref uint startAddr)
        {
            uint dataLength = 0;
            if (string.IsNullOrEmpty(filePath))
            {
                return 0;
            }
            try
            {
                using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    using (StreamReader sr = new StreamReader(fs))
                    {
                        while (sr.ReadLine() is string str)
                        {
                            if (str.StartsWith(":"))
                            {
                                if (str.Substring(1, 8) == "00000001")  //文件结束
                                {
                                    break;
                                }
                                else if (str.Substring(8, 1) == "0" || str.Substring(8, 1) == "1")  //存储器记录
                                {
                                    uint count = uint.Parse(str.Substring(1, 2), System.Globalization.NumberStyles.HexNumber);
                                    uint address = uint.Parse(str.Substring(3, 4), System.Globalization.NumberStyles.HexNumber);
                                    // The first stored record fixes startAddr as its 16-bit
                                    // address plus a fixed base, so address 0x0000 gives
                                    // 0x08000000. Later record addresses are not used; their bytes
                                    // are simply appended.
                                    if (dataLength == 0)
                                    {
                                        startAddr = address + 0x08000000;
                                    }
                                    // Byte i of a record sits at character 9 + 2i, so a count of
                                    // 0x10 reads characters 9 to 40.
                                    for (int i = 0; i < count; ++i)
                                    {
                                        buffer[dataLength++] = byte.Parse(str.Substring(i * 2 + 9, 2), System.Globalization.NumberStyles.HexNumber);
                                    }
                                }
                            }
                            else
                                return 0;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message); 
                return 0;
            }
            return dataLength;
        }
    }
}
