using System.Linq;
using System.Text;

namespace SymeVan.Core.Utility.Protocol.FrameBuilders
{
    /// <summary>
    /// A text frame: 0x00, the payload in UTF-8, 0xFF.
    /// </summary>
    public class XDataFrame
    {
        public XDataFrame()
        {
        }

        public XDataFrame(string payload)
        {
            this.Payload = payload;
        }

        public string Payload { get; set; }

        public byte[] ToBytes()
        {
            return new byte[] { 0x00 }.Concat(Encoding.UTF8.GetBytes(this.Payload)).Concat(new byte[] { 0xFF }).ToArray();
        }
    }
}
