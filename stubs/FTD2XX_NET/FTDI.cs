// Stand-in for FTDI's D2XX driver wrapper FTD2XX_NET together with the devices on its cables,
// neither of which can be had here. It holds only the members that ELNOVO calls.
// FTD2XX_DEVICES lists the attached devices by model, comma-separated (e.g. "NT200,NT200"); unset
// or empty means none. When FTD2XX_DIR names a folder, each device keeps there, as <serial>.bin,
// the data bytes it accepted since its last handshake.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace FTD2XX_NET
{
    public class FTDI
    {
        public enum FT_STATUS { FT_OK, FT_DEVICE_NOT_FOUND, FT_DEVICE_NOT_OPENED }
        public enum FT_DATA_BITS { FT_BITS_8 = 8 }
        public enum FT_STOP_BITS { FT_STOP_BITS_2 = 2 }
        public enum FT_PARITY { FT_PARITY_NONE }

        public class FT_DEVICE_INFO_NODE
        {
            public string SerialNumber;
        }

        static readonly byte[] ok = { 0x55, 0xAA, 0x4F, 0x4B };
        static readonly byte[] no = { 0x55, 0xAA, 0x4E, 0x4F };

        string model;
        string serial;
        readonly List<byte> replies = new List<byte>();

        static string[] Devices()
        {
            string list = Environment.GetEnvironmentVariable("FTD2XX_DEVICES") ?? "";
            return list.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
        }

        static string Serial(int index)
        {
            return "FT" + (index + 1).ToString("D6");
        }

        public FT_STATUS GetNumberOfDevices(ref uint devcount)
        {
            devcount = (uint)Devices().Length;
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS GetDeviceList(FT_DEVICE_INFO_NODE[] devicelist)
        {
            int count = Math.Min(devicelist.Length, Devices().Length);
            for (int i = 0; i < count; i++)
            {
                devicelist[i] = new FT_DEVICE_INFO_NODE { SerialNumber = Serial(i) };
            }
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS OpenByIndex(uint index)
        {
            string[] devices = Devices();
            if (index >= devices.Length)
            {
                return FT_STATUS.FT_DEVICE_NOT_FOUND;
            }
            model = devices[index].Trim();
            serial = Serial((int)index);
            replies.Clear();
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS Close()
        {
            FT_STATUS status = Opened();
            model = null;
            return status;
        }

        FT_STATUS Opened()
        {
            return model == null ? FT_STATUS.FT_DEVICE_NOT_OPENED : FT_STATUS.FT_OK;
        }

        public FT_STATUS ResetPort()
        {
            return Opened();
        }

        public FT_STATUS SetBaudRate(uint BaudRate)
        {
            return Opened();
        }

        public FT_STATUS SetDataCharacteristics(FT_DATA_BITS DataBits, FT_STOP_BITS StopBits, FT_PARITY Parity)
        {
            return Opened();
        }

        public FT_STATUS SetTimeouts(uint ReadTimeout, uint WriteTimeout)
        {
            return Opened();
        }

        /// <summary>
        /// The device answers each write at once: OK to its own model name (the handshake, which
        /// also empties what it keeps), to a 4-byte 55 AA command, and to a data frame (4 header
        /// bytes, 2 number bytes, data, 1 checksum) whose checksum is the byte sum of its data;
        /// NO to anything else.
        /// </summary>
        public FT_STATUS Write(byte[] dataBuffer, int numBytesToWrite, ref uint numBytesWritten)
        {
            if (model == null)
            {
                return FT_STATUS.FT_DEVICE_NOT_OPENED;
            }
            bool accepted;
            if (numBytesToWrite >= 4 && dataBuffer[0] == 0x55 && dataBuffer[1] == 0xAA)
            {
                byte sum = 0;
                for (int i = 6; i < numBytesToWrite - 1; i++)
                {
                    sum += dataBuffer[i];
                }
                accepted = numBytesToWrite == 4 || (numBytesToWrite >= 7 && sum == dataBuffer[numBytesToWrite - 1]);
                if (accepted && numBytesToWrite > 4)
                {
                    Keep(dataBuffer, 6, numBytesToWrite - 7, FileMode.Append);
                }
            }
            else
            {
                accepted = Encoding.ASCII.GetString(dataBuffer, 0, numBytesToWrite) == model;
                if (accepted)
                {
                    Keep(dataBuffer, 0, 0, FileMode.Create);
                }
            }
            replies.AddRange(accepted ? ok : no);
            numBytesWritten = (uint)numBytesToWrite;
            return FT_STATUS.FT_OK;
        }

        void Keep(byte[] frame, int offset, int count, FileMode mode)
        {
            string dir = Environment.GetEnvironmentVariable("FTD2XX_DIR");
            if (string.IsNullOrEmpty(dir))
            {
                return;
            }
            using (FileStream file = new FileStream(Path.Combine(dir, serial + ".bin"), mode))
            {
                file.Write(frame, offset, count);
            }
        }

        public FT_STATUS GetRxBytesAvailable(ref uint RxQueue)
        {
            RxQueue = (uint)replies.Count;
            return Opened();
        }

        public FT_STATUS Read(byte[] dataBuffer, uint numBytesToRead, ref uint numBytesRead)
        {
            numBytesRead = (uint)Math.Min(numBytesToRead, replies.Count);
            replies.CopyTo(0, dataBuffer, 0, (int)numBytesRead);
            replies.RemoveRange(0, (int)numBytesRead);
            return Opened();
        }
    }
}
