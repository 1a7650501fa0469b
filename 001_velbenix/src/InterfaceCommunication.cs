/*
 * Defines the one callback through which a product page receives a command, its data, the product
 * name and raw bytes.
 */
using System.Collections.Generic;

namespace velbenix
{
    /// <summary>
    /// 产品页面的通讯接口：串口页面把收到的数据交给当前显示的页面
    /// </summary>
    public interface InterfaceCommunication
    {
        void Communication(string cmd, string data, string currentProduct, List<byte> input);
    }
}
