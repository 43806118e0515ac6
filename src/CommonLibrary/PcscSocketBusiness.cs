/*
 * Reads the UID of the card on the first PC/SC reader through P/Invoke into winscard. The steps
 * run in order: establish a context, list the readers, connect to the first one, and send a GET
 * DATA command. Any step that fails ends the method with RtnCode 0 and a reason in RtnMsg. Handles
 * that were opened are always released in finally.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using LibDll;

namespace CommonLibrary
{
    /// <summary>
    /// 读卡器：通过系统的PC/SC库（winscard）读取卡号
    /// </summary>
    public class PcscSocketBusiness
    {
        [DllImport("winscard")]
        static extern int SCardEstablishContext(uint dwScope, IntPtr pvReserved1, IntPtr pvReserved2, out IntPtr phContext);
        [DllImport("winscard")]
        static extern int SCardListReaders(IntPtr hContext, string mszGroups, byte[] mszReaders, ref uint pcchReaders);
        [DllImport("winscard")]
        static extern int SCardConnect(IntPtr hContext, string szReader, uint dwShareMode, uint dwPreferredProtocols, out IntPtr phCard, out uint pdwActiveProtocol);
        [DllImport("winscard")]
        static extern int SCardTransmit(IntPtr hCard, uint[] pioSendPci, byte[] pbSendBuffer, uint cbSendLength, IntPtr pioRecvPci, byte[] pbRecvBuffer, ref uint pcbRecvLength);
        [DllImport("winscard")]
        static extern int SCardDisconnect(IntPtr hCard, uint dwDisposition);
        [DllImport("winscard")]
        static extern int SCardReleaseContext(IntPtr hContext);

        /// <summary>
        /// 读取第一个读卡器上的卡号：RtnCode为1时RtnMsg是卡号（大写十六进制），否则是失败原因
        /// </summary>
        public RtnMessage GetCardUID()
        {
            RtnMessage rtn = new RtnMessage();
            IntPtr context = IntPtr.Zero;
            IntPtr card = IntPtr.Zero;
            try
            {
                // The reader names arrive in a 1024-byte buffer. On input, length holds the buffer
                // size; SCardListReaders then sets it to the size actually used.
                byte[] readers = new byte[1024];
                uint length = (uint)readers.Length;
                // Failing to get a context and failing to list readers both report the same "no
                // reader" message.
                if (SCardEstablishContext(2, IntPtr.Zero, IntPtr.Zero, out context) != 0 || SCardListReaders(context, null, readers, ref length) != 0)
                {
                    rtn.RtnMsg = "未找到读卡器";
                    return rtn;
                }
                // 读卡器列表以\0分隔，取第一个
                string reader = Encoding.ASCII.GetString(readers, 0, Array.IndexOf(readers, (byte)0));
                // The out parameter protocol holds the protocol the card actually uses. It is
                // passed back in the send header below.
                if (SCardConnect(context, reader, 2, 3, out card, out uint protocol) != 0)
                {
                    rtn.RtnMsg = "未检测到卡片";
                    return rtn;
                }
                // GET DATA命令读取UID，应答以状态字90 00结尾
                byte[] recv = new byte[258];
                // The 258-byte buffer holds up to 256 data bytes plus the two status bytes.
                // recvLength goes in as the capacity and comes back as the number of bytes
                // received.
                uint recvLength = (uint)recv.Length;
                // A reply is rejected when the call fails, when it is shorter than the two status
                // bytes, or when it does not end in 90 00.
                if (SCardTransmit(card, new uint[] { protocol, 8 }, new byte[] { 0xFF, 0xCA, 0x00, 0x00, 0x00 }, 5, IntPtr.Zero, recv, ref recvLength) != 0
                    || recvLength < 2 || recv[recvLength - 2] != 0x90 || recv[recvLength - 1] != 0x00)
                {
                    rtn.RtnMsg = "读卡失败";
                    return rtn;
                }
                rtn.RtnCode = 1;
                // The two status bytes are dropped and the dashes removed. For example, 04 A1 B2
                // C3 90 00 with length 6 gives "04-A1-B2-C3", which becomes "04A1B2C3".
                rtn.RtnMsg = BitConverter.ToString(recv, 0, (int)recvLength - 2).Replace("-", "");
            }
            catch (Exception ex)
            {
                // Any exception, for example one raised when the reader list has no terminating
                // zero, is returned as text with RtnCode left at 0.
                rtn.RtnMsg = ex.Message;
            }
            finally
            {
                // The card is disconnected before its context is released, because the card handle
                // was obtained from that context.
                if (card != IntPtr.Zero)
                {
                    SCardDisconnect(card, 0);
                }
                if (context != IntPtr.Zero)
                {
                    SCardReleaseContext(context);
                }
            }
            return rtn;
        }
    }
}
