/*
 * Runs one upload session to a single FTDI USB serial device. Each instance is meant for its own
 * thread. ThreadDupdateset records the device index and file path, then one of the four
 * Thread*Proc methods does the work: it opens and configures the device, sends a model greeting,
 * streams the file in fixed-size framed and checksummed blocks, sends an end command and closes.
 * deviceup sends one block and waits for the acknowledge or reject pattern, which bytecompare
 * finds in the reply. Progress and results go out through the static fields, and each return path
 * of a Proc raises readynum once.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using FTD2XX_NET;

namespace ELNOVO
{
    /// <summary>
    /// Each instance holds its own FTDI object and status, so one instance serves one device
    /// session. Only the static counters are shared between instances.
    /// </summary>
    public class ThreadDupdate
    {
        /// <summary>
        /// Zero-based position of the device in the FTDI device list. OpenByIndex uses it, and it
        /// also picks the serial number shown in an open-failure message.
        /// </summary>
        uint index;
        uint totalcnt;
        /// <summary>
        /// Each Proc fills this from GetNumberOfDevices before use, overwriting the reset done in
        /// ThreadDupdateset.
        /// </summary>
        uint ftdiDeviceCount = 0;
        /// <summary>
        /// Path of the update file, trimmed of surrounding whitespace. Each session opens it on its
        /// own.
        /// </summary>
        string inputfilename;
        /// <summary>
        /// These statics are shared by all instances. readynum counts sessions that have ended,
        /// susnum counts successful uploads, and processnum/processmax are the current file
        /// position and file length for the progress bar. Sessions run on parallel threads, so
        /// readynum and susnum change only through Interlocked.
        /// </summary>
        public static int readynum;//防止进程处理速度极不平衡，产生进度条回跳
        public static int susnum;
        public static int processnum;
        /// <summary>
        /// Plain assignments rather than Interlocked. With parallel sessions, the last session to
        /// open its file sets the total, and the last to finish a frame sets the position.
        /// </summary>
        public static int processmax;
        /// <summary>
        /// Status of the most recent FTDI call. Each call overwrites it, so only a check made right
        /// after a call reflects that call.
        /// </summary>
        FTDI.FT_STATUS ftStatus = FTDI.FT_STATUS.FT_OK;
        /// <summary>
        /// This session's device handle. On every path where the open succeeded, the Proc closes it
        /// before returning.
        /// </summary>
        FTDI myFtdiDevice = new FTDI();

        /// <summary>
        /// Must be called before a Proc is started. It stores the index, total and trimmed path. It
        /// always returns 1, and a null inputfile throws at Trim.
        /// </summary>
        public int ThreadDupdateset(uint number, uint total, string inputfile)
        {
            index = number;
            totalcnt = total;
            ftdiDeviceCount = 0;
            inputfilename = inputfile.Trim();
            return 1;
        }

        /// <summary>
        /// Opens the update file for reading, or returns null when it does not exist or cannot be
        /// opened, so that the session reports it and still ends the device session.
        /// </summary>
        private System.IO.FileStream openinputfile()
        {
            try
            {
                // FileShare.Read lets several sessions hold the same file open for reading at
                // once, since each session reads it independently.
                return System.IO.File.Open(inputfilename, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns 1 when b occurs as a contiguous run anywhere in a, and 0 otherwise, using a
        /// plain sliding search. Example: a = {00 55 AA 4F 4B}, b = {55 AA 4F 4B}. Offset 0 fails
        /// at j = 0. Offset 1 matches all four bytes, so j reaches 4 and 1 is returned.
        /// </summary>
        private int bytecompare(byte[] a, byte[] b)
        {
            int x = 0;
            int i = 0;
            int j = 0;

            // A reply shorter than the four-byte pattern can never match alone. Such fragments are
            // found only once deviceup has appended them to its cache.
            if (a.Length < b.Length)
            {
                return 0;
            }
            // i runs up to and including the last offset where b still fits inside a.
            for (i = 0; i <= (a.Length - b.Length); i++)
            {
                for (j = 0; j < b.Length; j++)
                {
                    x = a[i + j] - b[j];
                    if (x == 0)   // 相同继续比较
                    {
                        continue;
                    }
                    else
                    {
                        break;
                    }
                }
                // j equals b.Length only when the inner loop ran to the end without a break,
                // meaning every byte matched at offset i.
                if (j == b.Length) return 1;
            }
            return 0;
        }

        /// <summary>
        /// Sends the whole dataToWrite array and waits for a verdict, resending up to writecount
        /// times in all (at least once, even for 0). It returns 1 on the acknowledge pattern. It
        /// returns 0 on the reject pattern, on any FTDI error, when the reply cache would reach
        /// 1000 bytes, or when the attempts run out. sleeptime is the poll interval. Example:
        /// writecount 2 and sleeptime 100 give two attempts, each polling up to four times at 100
        /// ms and then pausing 1500 ms.
        /// </summary>
        private int deviceup(byte[] dataToWrite, uint writecount, int sleeptime)
        {
            uint numBytes = 0;
            uint cachelength = 0;
            uint numBytesWritten = 0;
            uint numBytesRead = 0;

            // Replies are collected here across reads and across retries, so a pattern split over
            // two reads is still found. cachelength is never reset inside the outer loop.
            byte[] cache = new byte[1000];
            byte[] dataRead = null;
            // Both patterns begin with the same 55 AA header the outgoing commands use, and differ
            // only in their last two bytes.
            byte[] trueans = { 0x55, 0xAA, 0x4F, 0x4B };
            byte[] falseans = { 0x55, 0xAA, 0x4E, 0x4F };
            // Poll counter for the current attempt. It is reset before each resend.
            int count = 0;
            // Number of attempts made so far, compared with writecount after each pause.
            uint t = 0;

            do
            {
                // The full array is written on every attempt. A failed write shows a message box
                // from this worker thread and returns 0 at once, with no retry.
                ftStatus = myFtdiDevice.Write(dataToWrite, dataToWrite.Length, ref numBytesWritten);
                if (ftStatus != FTDI.FT_STATUS.FT_OK)
                {
                    System.Windows.Forms.MessageBox.Show("Failed to write to device (error " + ftStatus.ToString() + ")");
                    return 0;
                }
                // Resetting these per attempt gives each resend its own set of up to four polls.
                numBytes = 0;
                count = 0;
                do
                {
                    // The poll loop ends as soon as any byte is waiting, or after the fourth poll.
                    // Each poll is followed by sleeptime ms, so with 100 ms an attempt waits at
                    // most about 400 ms for the first byte.
                    ftStatus = myFtdiDevice.GetRxBytesAvailable(ref numBytes);
                    if (ftStatus != FTDI.FT_STATUS.FT_OK)
                    {
                        System.Windows.Forms.MessageBox.Show("Failed to get number of bytes available to read (error " + ftStatus.ToString() + ")");
                        return 0;
                    }
                    // Wait for data to be read
                    Thread.Sleep(sleeptime);
                } while ((numBytes < 1) && (count++ < 3));

                numBytesRead = 0;
                // When nothing arrived, the attempt goes straight to the 1500 ms pause and the
                // next resend.
                if (0 != numBytes)
                {
                    // Only the bytes available right now are read. Bytes that arrive later are
                    // collected by a later attempt, after a resend.
                    dataRead = new byte[numBytes];
                    ftStatus = myFtdiDevice.Read(dataRead, numBytes, ref numBytesRead);
                    if (ftStatus != FTDI.FT_STATUS.FT_OK)
                    {
                        System.Windows.Forms.MessageBox.Show("Failed to read data (error " + ftStatus.ToString() + ")");
                        return 0;
                    }
                    // The fresh read is checked first, acknowledge before reject, so a read
                    // holding both counts as success.
                    if (bytecompare(dataRead, trueans) == 1)
                    {
                        return 1;
                    }
                    if (bytecompare(dataRead, falseans) == 1)
                    {
                        return 0;
                    }
                    // Bytes are appended only while the total stays below 1000; otherwise the loop
                    // is left and 0 is returned even if attempts remain. Example: 990 cached bytes
                    // plus a 20-byte read make 1010, which ends the call.
                    if ((cachelength + numBytesRead) < 1000)
                    {
                        dataRead.CopyTo(cache, (int)cachelength);
                        cachelength += numBytesRead;
                    }
                    else
                    {
                        break;//超长
                    }
                    // Searching the whole cache catches a pattern split across reads, such as 55
                    // AA in one read and 4F 4B in the next. The unfilled tail is zero, so it
                    // cannot start a match.
                    if (bytecompare(cache, trueans) == 1)
                    {
                        return 1;
                    }
                    if (bytecompare(cache, falseans) == 1)
                    {
                        return 0;
                    }
                }
                // Pause before the next resend when this attempt gave no verdict.
                Thread.Sleep(1500);
            } while (++t < writecount);

            // Reached when every attempt passed without a verdict, or after the cache limit was
            // hit.
            return 0;
        }

        /// <summary>
        /// NT200 DTC session. It greets the device with "NT200", sends the file in 264-byte frames
        /// under header 55 AA 41 74 carrying a running frame number, then sends the end command.
        /// The device count, device list, open and each configuration step are checked in turn, and
        /// any failure increments readynum and returns.
        /// </summary>
        public void ThreadNT200DTCProc()
        {
            ftStatus = myFtdiDevice.GetNumberOfDevices(ref ftdiDeviceCount);
            if (ftStatus != FTDI.FT_STATUS.FT_OK)
            {
                System.Windows.Forms.MessageBox.Show("Failed to get number of devices (error: " + ftStatus.ToString() + ")");
                // Counting early exits too keeps readynum equal to the number of sessions that
                // ended, failed or not.
                Interlocked.Increment(ref readynum);
                Thread.Sleep(100);
                return;
            }
            else if (ftdiDeviceCount == 0)
            {
                System.Windows.Forms.MessageBox.Show("Failed to get device list,because the number is ");
                Interlocked.Increment(ref readynum);
                Thread.Sleep(100);
                return;
            }
            else
            {
                // The list is used only for the serial number in the open-failure message, which
                // requires index to be below ftdiDeviceCount.
                FTDI.FT_DEVICE_INFO_NODE[] ftdiDeviceList = new FTDI.FT_DEVICE_INFO_NODE[ftdiDeviceCount];
                ftStatus = myFtdiDevice.GetDeviceList(ftdiDeviceList);
                if (ftStatus != FTDI.FT_STATUS.FT_OK)
                {
                    Interlocked.Increment(ref readynum);
                    Thread.Sleep(100);
                    return;
                }

                // The device is opened, its port reset, and opened again. Only the second open's
                // status is tested; the first two results are overwritten.
                ftStatus = myFtdiDevice.OpenByIndex(index);
                ftStatus = myFtdiDevice.ResetPort();
                ftStatus = myFtdiDevice.OpenByIndex(index);

                if (ftStatus != FTDI.FT_STATUS.FT_OK)
                {
                    System.Windows.Forms.MessageBox.Show("Failed to open device (error: " + ftStatus.ToString() + "；And device serialnumber is:" + ftdiDeviceList[index].SerialNumber + ")。");
                    ftStatus = myFtdiDevice.Close();
                    Interlocked.Increment(ref readynum);
                    Thread.Sleep(100);
                    return;
                }
                // The link runs at 57600 baud with 8 data bits, 2 stop bits and no parity, and the
                // device end must use the same settings.
                ftStatus = myFtdiDevice.SetBaudRate(57600);
                if (ftStatus != FTDI.FT_STATUS.FT_OK)
                {
                    System.Windows.Forms.MessageBox.Show("Failed to set Baud rate (error " + ftStatus.ToString() + ")");
                    ftStatus = myFtdiDevice.Close();
                    Interlocked.Increment(ref readynum);
                    Thread.Sleep(100);
                    return;
                }
                // Set data characteristics - Data bits, Stop bits, Parity
                ftStatus = myFtdiDevice.SetDataCharacteristics(FTDI.FT_DATA_BITS.FT_BITS_8, FTDI.FT_STOP_BITS.FT_STOP_BITS_2, FTDI.FT_PARITY.FT_PARITY_NONE);
                if (ftStatus != FTDI.FT_STATUS.FT_OK)
                {
                    System.Windows.Forms.MessageBox.Show("Failed to set data characteristics (error " + ftStatus.ToString() + ")");
                    ftStatus = myFtdiDevice.Close();
                    Interlocked.Increment(ref readynum);
                    Thread.Sleep(100);
                    return;
                }
                // Read timeout 5000 ms, write timeout 0. deviceup reads only as many bytes as the
                // driver reports waiting, so its reads do not wait on the read timeout.
                ftStatus = myFtdiDevice.SetTimeouts(5000, 0);
                if (ftStatus != FTDI.FT_STATUS.FT_OK)
                {
                    System.Windows.Forms.MessageBox.Show("Failed to set timeouts (error " + ftStatus.ToString() + ")");
                    ftStatus = myFtdiDevice.Close();
                    Interlocked.Increment(ref readynum);
                    Thread.Sleep(100);
                    return;
                }
                // The greeting is the five ASCII bytes of the model name. The device must
                // acknowledge it within two attempts of about 400 ms of polling plus 1500 ms pause
                // each.
                byte[] dataToWrite = System.Text.Encoding.ASCII.GetBytes("NT200");
                byte[] openDTC = { 0x55, 0xAA, 0x41, 0x74 };

                if (1 != deviceup(dataToWrite, 2, 100))
                {
                    System.Windows.Forms.MessageBox.Show("Failed to open device!");
                    Thread.Sleep(100);
                    ftStatus = myFtdiDevice.Close();                   //此处未关机
                    Interlocked.Increment(ref readynum);
                    Thread.Sleep(100);
                    return;
                }
                Thread.Sleep(100);

                int byteread = 0;
                ushort lastnumber = 0;
                ushort currentnumber = 0;
                byte[] currentbyte = new byte[2];
                // Frame layout, 271 bytes in all: command header at 0 to 3, big-endian frame
                // number at 4 to 5, 264 data bytes at 6 to 269, and the additive data checksum at
                // 270.
                byte[] programstart = new byte[271];
                byte chksum = 0;
                int ackcnt = 0;

                // The header is copied once. Each frame then overwrites only the number, the data
                // and the checksum.
                openDTC.CopyTo(programstart, 0);
                byte[] buffer = new byte[264];

                // If the file cannot be opened, no frames are sent and susnum is untouched. The
                // end command is still sent and the device closed.
                System.IO.FileStream readstream = openinputfile();
                if (readstream == null)
                {
                    System.Windows.Forms.MessageBox.Show("Failed to open update file! Please make sure the file exists.");
                    Thread.Sleep(1000);
                }
                else
                {
                    // Progress total in bytes. processnum is set to the stream position after each
                    // acknowledged frame, so the two together give the fraction sent.
                    processmax = (int)readstream.Length;
                    //改成逐点更新 nt200DTC,面对大数据量

                    do
                    {
                        // Number of the frame about to be sent, starting at 0.
                        lastnumber = currentnumber;
                        // On a little-endian machine BitConverter yields the low byte first.
                        // Swapping through chksum, used here only as a temporary, puts the number
                        // high byte first. Example: frame 258 = 0x0102 comes out as {02 01} and is
                        // swapped to {01 02}.
                        currentbyte = BitConverter.GetBytes(lastnumber);
                        chksum = currentbyte[0];
                        currentbyte[0] = currentbyte[1];
                        currentbyte[1] = chksum;
                        currentbyte.CopyTo(programstart, 4);

                        byteread = readstream.Read(buffer, 0, 264); // read 264 byte from the binnary file
                        if (0 == byteread) // end of reading
                        {
                            break;
                        }
                        if (byteread < 264)  // padding 0 to 264-byte
                        {
                            for (int i = byteread; i < 264; i++)
                            {
                                buffer[i] = 0x00;
                            }
                        }
                        // The checksum is the sum of all 264 data bytes, padding included,
                        // wrapping modulo 256. Example: data bytes F0 and 20 with the rest zero
                        // give 10.
                        chksum = 0;
                        for (int i = 0; i < 264; i++)
                        {
                            chksum += buffer[i];
                        }
                        programstart[270] = chksum;
                        buffer.CopyTo(programstart, 6);
                        // As a ushort the counter wraps to 0 after 65535, so frame numbers repeat
                        // on very long files.
                        currentnumber++;

                        // Only one attempt is made per block. ackcnt counts acknowledged blocks.
                        if (1 == deviceup(programstart, 1, 50))
                        {
                            ackcnt++;
                        }
                        else
                        {
                            // The number shown is the byte count of the failing block's read, not
                            // the frame index.
                            System.Windows.Forms.MessageBox.Show("update fail,please try again:" + byteread);
                            // On failure susnum is lowered here, and the increment after the loop
                            // raises it again. A failed run therefore leaves susnum unchanged, and
                            // a full run adds one.
                            Interlocked.Decrement(ref susnum);
                            break;
                        }
                        // Updated only after an acknowledged frame, so the bar never counts a
                        // refused block.
                        processnum = (int)readstream.Position;
                    } while (byteread > 0);
                    // Also reached at once for an empty file, where the first read returns 0. Then
                    // no frame is sent, yet susnum still rises by one.
                    Interlocked.Increment(ref susnum);
                }
                // Closing after the loop releases the file on every exit from it: end of file, a
                // refused frame, or no loop at all.
                if (null != readstream)
                    readstream.Close();


                // The end command follows on every path after a successful greeting, including a
                // missing file and a refused frame. Its result only decides whether a message is
                // shown.
                byte[] endbyte = { 0x55, 0xAA, 0x45, 0x4E };
                // One attempt with a 2000 ms poll interval gives the device up to about 8 seconds
                // to answer.
                if (1 != deviceup(endbyte, 1, 2000))
                {
                    System.Windows.Forms.MessageBox.Show("Failed to close device!");
                    Thread.Sleep(100);
                }
                ftStatus = myFtdiDevice.Close();
            }
            // The one readynum increment for sessions that passed the device-count checks and did
            // not return early.
            Interlocked.Increment(ref readynum);
            Thread.Sleep(100);
        }
        /// <summary>
        /// NT200 program session. After the "NT200" greeting it sends the erase command 55 AA 44
        /// 45, and streams the file only if that is acknowledged, in 512-byte frames under 55 AA 50
        /// 47. Unlike the DTC sessions, the position field carries the byte offset, not the frame
        /// number. If the open fails, the session returns without calling Close.
        /// </summary>
        public void ThreadNT200PROGRAMProc()
        {
            ftStatus = myFtdiDevice.GetNumberOfDevices(ref ftdiDeviceCount);
            if (ftStatus != FTDI.FT_STATUS.FT_OK)
            {
                System.Windows.Forms.MessageBox.Show("Failed to get number of devices (error: " + ftStatus.ToString() + ")");
                Interlocked.Increment(ref readynum);
                System.Threading.Thread.Sleep(100);
                return;
            }
            else if (ftdiDeviceCount == 0)
            {
                System.Windows.Forms.MessageBox.Show("Failed to get number of devices (error " + ftStatus.ToString() + ")");
                Interlocked.Increment(ref readynum);
                System.Threading.Thread.Sleep(100);
                return;
            }
            else
            {
                FTDI.FT_DEVICE_INFO_NODE[] ftdiDeviceList = new FTDI.FT_DEVICE_INFO_NODE[ftdiDeviceCount];
                ftStatus = myFtdiDevice.GetDeviceList(ftdiDeviceList);
                ftStatus = myFtdiDevice.OpenByIndex(index);
                ftStatus = myFtdiDevice.ResetPort();
                // Gives the port 150 ms after ResetPort before it is opened again. As before, only
                // the second open's status is tested.
                System.Threading.Thread.Sleep(150);
                ftStatus = myFtdiDevice.OpenByIndex(index);

                if (ftStatus != FTDI.FT_STATUS.FT_OK)
                {
                    System.Windows.Forms.MessageBox.Show("Failed to open device (error " + ftStatus.ToString() + ")");
                    Interlocked.Increment(ref readynum);
                    System.Threading.Thread.Sleep(100);
                    return;
                }
                ftStatus = myFtdiDevice.SetBaudRate(57600);
                if (ftStatus != FTDI.FT_STATUS.FT_OK)
                {
                    System.Windows.Forms.MessageBox.Show("Failed to set Baud rate (error " + ftStatus.ToString() + ")");
                    ftStatus = myFtdiDevice.Close();
                    Interlocked.Increment(ref readynum);
                    System.Threading.Thread.Sleep(100);
                    return;
                }
                // Set data characteristics - Data bits, Stop bits, Parity
                ftStatus = myFtdiDevice.SetDataCharacteristics(FTDI.FT_DATA_BITS.FT_BITS_8, FTDI.FT_STOP_BITS.FT_STOP_BITS_2, FTDI.FT_PARITY.FT_PARITY_NONE);
                if (ftStatus != FTDI.FT_STATUS.FT_OK)
                {
                    System.Windows.Forms.MessageBox.Show("Failed to set data characteristics (error " + ftStatus.ToString() + ")");
                    ftStatus = myFtdiDevice.Close();
                    Interlocked.Increment(ref readynum);
                    System.Threading.Thread.Sleep(100);
                    return;
                }
                ftStatus = myFtdiDevice.SetTimeouts(5000, 0);
                if (ftStatus != FTDI.FT_STATUS.FT_OK)
                {
                    System.Windows.Forms.MessageBox.Show("Failed to set timeouts (error " + ftStatus.ToString() + ")");
                    ftStatus = myFtdiDevice.Close();
                    Interlocked.Increment(ref readynum);
                    System.Threading.Thread.Sleep(100);
                    return;
                }
                byte[] dataToWrite = System.Text.Encoding.ASCII.GetBytes("NT200");
                byte[] clearflash = { 0x55, 0xAA, 0x44, 0x45 };
                byte[] programFLASH = { 0x55, 0xAA, 0x50, 0x47 };

                // The same greeting and two-attempt rule as the NT200 DTC session.
                if (1 != deviceup(dataToWrite, 2, 100))
                {
                    System.Windows.Forms.MessageBox.Show("Failed to open device!");
                    Thread.Sleep(100);
                    ftStatus = myFtdiDevice.Close();
                    Interlocked.Increment(ref readynum);
                    System.Threading.Thread.Sleep(100);
                    return;
                }

                // The erase request polls every 2000 ms, giving the device up to about 8 seconds.
                // If it is refused, no file is read, but the end command is still sent below.
                if (1 != deviceup(clearflash, 1, 2000))
                {
                    System.Windows.Forms.MessageBox.Show("Failed to clear device memory! Please make sure the flash memory is in good condition.");
                    Thread.Sleep(100);
                }
                else
                {
                    int byteread = 0;
                    ushort lastnumber = 0;
                    ushort currentnumber = 0;
                    byte[] currentbyte = new byte[2];
                    // Frame layout, 519 bytes: header at 0 to 3, big-endian offset at 4 to 5, 512
                    // data bytes at 6 to 517, checksum at 518.
                    byte[] programstart = new byte[519];
                    byte chksum = 0;
                    int ackcnt = 0;

                    programFLASH.CopyTo(programstart, 0);
                    byte[] buffer = new byte[512];

                    System.IO.FileStream readstream = openinputfile();
                    if (readstream == null)
                    {
                        System.Windows.Forms.MessageBox.Show("Failed to open update file! Please make sure the file exists.");
                        Thread.Sleep(1000);
                    }
                    else
                    {
                        processmax = (int)readstream.Length;

                        do
                        {
                            // The offset is currentnumber * 512, computed as int and truncated to
                            // 16 bits by the cast. Example: frame 3 gives 1536 = 0x0600, sent as
                            // 06 00. Frame 128 gives 65536, which becomes 0.
                            lastnumber = (ushort)(currentnumber * 512);
                            currentbyte = BitConverter.GetBytes(lastnumber);
                            chksum = currentbyte[0];
                            currentbyte[0] = currentbyte[1];
                            currentbyte[1] = chksum;
                            currentbyte.CopyTo(programstart, 4);

                            byteread = readstream.Read(buffer, 0, 512);
                            if (0 == byteread)
                            {
                                break;
                            }
                            if (byteread < 512)
                            {
                                for (int i = byteread; i < 512; i++)
                                {
                                    buffer[i] = 0x00;
                                }
                            }
                            // The same modulo-256 sum over the full padded block as in the DTC
                            // frames.
                            chksum = 0;
                            for (int i = 0; i < 512; i++)
                            {
                                chksum += buffer[i];
                            }
                            programstart[518] = chksum;
                            buffer.CopyTo(programstart, 6);
                            currentnumber++;

                            // Each frame gets one attempt polling every 100 ms, so about 400 ms
                            // pass before it counts as refused.
                            if (1 == deviceup(programstart, 1, 100))
                            {
                                ackcnt++;
                            }
                            else
                            {
                                // The number shown is ackcnt, the count of frames acknowledged
                                // before this one.
                                System.Windows.Forms.MessageBox.Show("update fail,please try again:" + ackcnt);
                                Interlocked.Decrement(ref susnum);
                                break;
                            }
                            //写Flash
                            processnum = (int)readstream.Position;
                        } while (byteread > 0);//小于512BYTE时一般意味着读文件结束

                        // Reached both after a full upload and after a failed block. See the
                        // balancing decrement inside the loop.
                        Interlocked.Increment(ref susnum);
                    }
                    // Closed whether the loop ended at end of file or on a refused frame.
                    if (null != readstream)
                        readstream.Close();
                }

                // Unlike the other sessions, a refused end command here shows no message; the
                // device is closed either way.
                byte[] endbyte = { 0x55, 0xAA, 0x45, 0x4E };
                if (1 != deviceup(endbyte, 1, 2000))
                {
                    Thread.Sleep(100);
                }
                ftStatus = myFtdiDevice.Close();
            }
            // Paths that reach here include an erase refusal and a missing file, so readynum still
            // rises once.
            Interlocked.Increment(ref readynum);
            System.Threading.Thread.Sleep(100);
        }

        /// <summary>
        /// NT300 program session with no erase step. After the "NT300" greeting it streams the file
        /// in 64-byte frames under 55 AA 50 47, with the position field again holding the byte
        /// offset truncated to 16 bits. It then sends the end command.
        /// </summary>
        public void ThreadNT300PROGRAMProc()
        {
            ftStatus = myFtdiDevice.GetNumberOfDevices(ref ftdiDeviceCount);
            if (ftStatus != FTDI.FT_STATUS.FT_OK)
            {
                System.Windows.Forms.MessageBox.Show("Failed to get number of devices (error: " + ftStatus.ToString() + ")");
                Interlocked.Increment(ref readynum);
                System.Threading.Thread.Sleep(100);
                return;
            }
            else if (ftdiDeviceCount == 0)
            {
                System.Windows.Forms.MessageBox.Show("Failed to get number of devices (error " + ftStatus.ToString() + ")");
                Interlocked.Increment(ref readynum);
                System.Threading.Thread.Sleep(100);
                return;
            }
            else
            {
                FTDI.FT_DEVICE_INFO_NODE[] ftdiDeviceList = new FTDI.FT_DEVICE_INFO_NODE[ftdiDeviceCount];
                ftStatus = myFtdiDevice.GetDeviceList(ftdiDeviceList);
                ftStatus = myFtdiDevice.OpenByIndex(index);
                ftStatus = myFtdiDevice.ResetPort();
                System.Threading.Thread.Sleep(150);
                ftStatus = myFtdiDevice.OpenByIndex(index);

                if (ftStatus != FTDI.FT_STATUS.FT_OK)
                {
                    System.Windows.Forms.MessageBox.Show("Failed to open device (error " + ftStatus.ToString() + ")");
                    Interlocked.Increment(ref readynum);
                    System.Threading.Thread.Sleep(100);
                    return;
                }
                ftStatus = myFtdiDevice.SetBaudRate(57600);
                if (ftStatus != FTDI.FT_STATUS.FT_OK)
                {
                    System.Windows.Forms.MessageBox.Show("Failed to set Baud rate (error " + ftStatus.ToString() + ")");
                    ftStatus = myFtdiDevice.Close();
                    Interlocked.Increment(ref readynum);
                    System.Threading.Thread.Sleep(100);
                    return;
                }
                // Set data characteristics - Data bits, Stop bits, Parity
                ftStatus = myFtdiDevice.SetDataCharacteristics(FTDI.FT_DATA_BITS.FT_BITS_8, FTDI.FT_STOP_BITS.FT_STOP_BITS_2, FTDI.FT_PARITY.FT_PARITY_NONE);
                if (ftStatus != FTDI.FT_STATUS.FT_OK)
                {
                    System.Windows.Forms.MessageBox.Show("Failed to set data characteristics (error " + ftStatus.ToString() + ")");
                    ftStatus = myFtdiDevice.Close();
                    Interlocked.Increment(ref readynum);
                    System.Threading.Thread.Sleep(100);
                    return;
                }
                ftStatus = myFtdiDevice.SetTimeouts(5000, 0);
                if (ftStatus != FTDI.FT_STATUS.FT_OK)
                {
                    System.Windows.Forms.MessageBox.Show("Failed to set timeouts (error " + ftStatus.ToString() + ")");
                    ftStatus = myFtdiDevice.Close();
                    Interlocked.Increment(ref readynum);
                    System.Threading.Thread.Sleep(100);
                    return;
                }
                // The greeting differs from the NT200 sessions only in the model name.
                byte[] dataToWrite = System.Text.Encoding.ASCII.GetBytes("NT300");
                byte[] programFLASH = { 0x55, 0xAA, 0x50, 0x47 };

                if (1 != deviceup(dataToWrite, 2, 100))
                {
                    System.Windows.Forms.MessageBox.Show("Failed to open device!");
                    Thread.Sleep(100);
                    ftStatus = myFtdiDevice.Close();
                    Interlocked.Increment(ref readynum);
                    System.Threading.Thread.Sleep(100);
                    return;
                }

                int byteread = 0;
                ushort lastnumber = 0;
                ushort currentnumber = 0;
                byte[] currentbyte = new byte[2];
                // Frame layout, 71 bytes: header at 0 to 3, big-endian offset at 4 to 5, 64 data
                // bytes at 6 to 69, checksum at 70.
                byte[] programstart = new byte[71];
                byte chksum = 0;
                int ackcnt = 0;

                programFLASH.CopyTo(programstart, 0);
                byte[] buffer = new byte[64];

                System.IO.FileStream readstream = openinputfile();
                if (readstream == null)
                {
                    System.Windows.Forms.MessageBox.Show("Failed to open update file! Please make sure the file exists.");
                    Thread.Sleep(1000);
                }
                else
                {
                    processmax = (int)readstream.Length;

                    do
                    {
                        // Example: frame 5 gives 320 = 0x0140, sent as 01 40. From frame 1024 on
                        // the offset wraps, since 1024 * 64 = 65536.
                        lastnumber = (ushort)(currentnumber * 64);
                        currentbyte = BitConverter.GetBytes(lastnumber);
                        chksum = currentbyte[0];
                        currentbyte[0] = currentbyte[1];
                        currentbyte[1] = chksum;
                        currentbyte.CopyTo(programstart, 4);

                        byteread = readstream.Read(buffer, 0, 64);
                        if (0 == byteread)
                        {
                            break;
                        }
                        // A short final read is zero-filled to a full 64-byte block, so every
                        // frame has the same length.
                        if (byteread < 64)
                        {
                            for (int i = byteread; i < 64; i++)
                            {
                                buffer[i] = 0x00;
                            }
                        }
                        chksum = 0;
                        for (int i = 0; i < 64; i++)
                        {
                            chksum += buffer[i];
                        }
                        programstart[70] = chksum;
                        buffer.CopyTo(programstart, 6);
                        currentnumber++;

                        // One attempt per frame with a 100 ms poll interval.
                        if (1 == deviceup(programstart, 1, 100))
                        {
                            ackcnt++;
                        }
                        else
                        {
                            System.Windows.Forms.MessageBox.Show("update fail,please try again");
                            Interlocked.Decrement(ref susnum);
                            break;
                        }
                        //写Flash
                        processnum = (int)readstream.Position;
                    } while (byteread > 0);//小于64BYTE时一般意味着读文件结束

                    // As in the other sessions, an empty file also reaches this increment without
                    // any frame having been sent.
                    Interlocked.Increment(ref susnum);
                }
                if (null != readstream)
                    readstream.Close();

                // Sent even when the file could not be opened, since the greeting already
                // succeeded.
                byte[] endbyte = { 0x55, 0xAA, 0x45, 0x4E };
                if (1 != deviceup(endbyte, 1, 2000))
                {
                    System.Windows.Forms.MessageBox.Show("Failed to close device!");
                    Thread.Sleep(100);
                }
                ftStatus = myFtdiDevice.Close();
            }
            Interlocked.Increment(ref readynum);
            System.Threading.Thread.Sleep(100);
        }
        /// <summary>
        /// NT300 DTC session. It opens once, without a port reset, after a 120 ms pause, greets
        /// with "NT300", and uses header 55 AA 41 54. Each loop pass sends two 264-byte frames that
        /// share one frame number; the second has bit 7 of the high byte set.
        /// </summary>
        public void ThreadNT300DTCProc()
        {
            ftStatus = myFtdiDevice.GetNumberOfDevices(ref ftdiDeviceCount);
            if (ftStatus != FTDI.FT_STATUS.FT_OK)
            {
                System.Windows.Forms.MessageBox.Show("Failed to get number of devices (error: " + ftStatus.ToString() + ")");
                Interlocked.Increment(ref readynum);
                System.Threading.Thread.Sleep(100);
                return;
            }
            else if (ftdiDeviceCount == 0)
            {
                System.Windows.Forms.MessageBox.Show("Failed to get number of devices (error " + ftStatus.ToString() + ")");
                Interlocked.Increment(ref readynum);
                System.Threading.Thread.Sleep(100);
                return;
            }
            else
            {
                FTDI.FT_DEVICE_INFO_NODE[] ftdiDeviceList = new FTDI.FT_DEVICE_INFO_NODE[ftdiDeviceCount];
                ftStatus = myFtdiDevice.GetDeviceList(ftdiDeviceList);
                System.Threading.Thread.Sleep(120);
                // Unlike the other three sessions, there is no ResetPort and no second open here.
                ftStatus = myFtdiDevice.OpenByIndex(index);
                if (ftStatus != FTDI.FT_STATUS.FT_OK)
                {
                    System.Windows.Forms.MessageBox.Show("Failed to open device (error " + ftStatus.ToString() + ")");
                    Interlocked.Increment(ref readynum);
                    System.Threading.Thread.Sleep(100);
                    return;
                }
                ftStatus = myFtdiDevice.SetBaudRate(57600);
                if (ftStatus != FTDI.FT_STATUS.FT_OK)
                {
                    System.Windows.Forms.MessageBox.Show("Failed to set Baud rate (error " + ftStatus.ToString() + ")");
                    ftStatus = myFtdiDevice.Close();
                    Interlocked.Increment(ref readynum);
                    System.Threading.Thread.Sleep(100);
                    return;
                }
                // Set data characteristics - Data bits, Stop bits, Parity
                ftStatus = myFtdiDevice.SetDataCharacteristics(FTDI.FT_DATA_BITS.FT_BITS_8, FTDI.FT_STOP_BITS.FT_STOP_BITS_2, FTDI.FT_PARITY.FT_PARITY_NONE);
                if (ftStatus != FTDI.FT_STATUS.FT_OK)
                {
                    System.Windows.Forms.MessageBox.Show("Failed to set data characteristics (error " + ftStatus.ToString() + ")");
                    ftStatus = myFtdiDevice.Close();
                    Interlocked.Increment(ref readynum);
                    System.Threading.Thread.Sleep(100);
                    return;
                }
                ftStatus = myFtdiDevice.SetTimeouts(5000, 0);
                if (ftStatus != FTDI.FT_STATUS.FT_OK)
                {
                    System.Windows.Forms.MessageBox.Show("Failed to set timeouts (error " + ftStatus.ToString() + ")");
                    ftStatus = myFtdiDevice.Close();
                    Interlocked.Increment(ref readynum);
                    System.Threading.Thread.Sleep(100);
                    return;
                }
                byte[] dataToWrite = System.Text.Encoding.ASCII.GetBytes("NT300");
                byte[] openDTC = { 0x55, 0xAA, 0x41, 0x54 };

                if (1 != deviceup(dataToWrite, 2, 100))
                {
                    System.Windows.Forms.MessageBox.Show("Failed to open device!");
                    Thread.Sleep(100);
                    ftStatus = myFtdiDevice.Close();                   //此处未关机
                    Interlocked.Increment(ref readynum);
                    System.Threading.Thread.Sleep(100);
                    return;
                }


                int byteread = 0;
                ushort lastnumber = 0;
                ushort currentnumber = 0;
                byte[] currentbyte = new byte[2];
                // Same 271-byte layout as the NT200 DTC frames.
                byte[] programstart = new byte[271];
                byte chksum = 0;
                int ackcnt = 0;

                openDTC.CopyTo(programstart, 0);
                byte[] buffer = new byte[264];

                System.IO.FileStream readstream = openinputfile();
                if (readstream == null)
                {
                    System.Windows.Forms.MessageBox.Show("Failed to open update file! Please make sure the file exists.");
                    Thread.Sleep(1000);
                }
                else
                {
                    processmax = (int)readstream.Length;

                    do
                    {
                        // Counts loop passes, not frames: each pass sends two frames under this
                        // number.
                        lastnumber = currentnumber;
                        currentbyte = BitConverter.GetBytes(lastnumber);
                        chksum = currentbyte[0];
                        currentbyte[0] = currentbyte[1];
                        currentbyte[1] = chksum;
                        currentbyte.CopyTo(programstart, 4);

                        byteread = readstream.Read(buffer, 0, 264); // read 264 byte from the binnary file
                        if (0 == byteread) // end of reading
                        {
                            break;
                        }
                        if (byteread < 264)  // padding 0 to 264-byte
                        {
                            for (int i = byteread; i < 264; i++)
                            {
                                buffer[i] = 0x00;
                            }
                        }
                        chksum = 0;
                        for (int i = 0; i < 264; i++)
                        {
                            chksum += buffer[i];
                        }
                        programstart[270] = chksum;
                        buffer.CopyTo(programstart, 6);
                        currentnumber++;

                        if (1 == deviceup(programstart, 1, 100))
                        {
                            ackcnt++;
                        }
                        else
                        {
                            System.Windows.Forms.MessageBox.Show("update fail,please try again:" + ackcnt);
                            Interlocked.Decrement(ref susnum);
                            break;
                        }
                        // After the swap, index 0 holds the high byte, so the second frame of the
                        // pair carries the same number with bit 7 of the high byte set. Example:
                        // pass 2 sends 00 02 and then 80 02.
                        currentbyte[0] |= 0x80;
                        currentbyte.CopyTo(programstart, 4);

                        // This read has no end-of-file check. Example: a 264-byte file fills the
                        // first frame, then this read returns 0, an all-zero frame is still sent,
                        // and the loop condition ends the loop afterwards.
                        byteread = readstream.Read(buffer, 0, 264); // read 264 byte from the binnary file
                        if (byteread < 264)  // padding 0 to 264-byte
                        {
                            for (int j = byteread; j < 264; j++)
                            {
                                buffer[j] = 0x00;
                            }
                        }
                        // The checksum covers the padded block just as for the first frame of the
                        // pair.
                        chksum = 0;
                        for (int j = 0; j < 264; j++)
                        {
                            chksum += buffer[j];
                        }
                        programstart[270] = chksum;
                        buffer.CopyTo(programstart, 6);

                        // The second frame also gets a single attempt. A refusal here ends the
                        // loop with the first frame of the pair already accepted.
                        if (1 == deviceup(programstart, 1, 100))
                        {
                            ackcnt++;
                        }
                        else
                        {
                            System.Windows.Forms.MessageBox.Show("update fail,please try again 后" + ackcnt);
                            Interlocked.Decrement(ref susnum);
                            break;
                        }
                        // Progress is updated once per pass, after both frames were acknowledged.
                        processnum = (int)readstream.Position;
                    } while (byteread > 0);
                    // The same balancing increment as in the other sessions, reached after a full
                    // run or a refused frame.
                    Interlocked.Increment(ref susnum);
                }
                if (null != readstream)
                    readstream.Close();


                // Closing command with one attempt and up to about 8 seconds of polling.
                byte[] endbyte = { 0x55, 0xAA, 0x45, 0x4E };
                if (1 != deviceup(endbyte, 1, 2000))
                {
                    System.Windows.Forms.MessageBox.Show("Failed to close device!");
                    Thread.Sleep(100);
                }
                ftStatus = myFtdiDevice.Close();
            }
            // Final readynum increment for sessions that reached the device-list step.
            Interlocked.Increment(ref readynum);
            System.Threading.Thread.Sleep(100);
        }

    }
}
