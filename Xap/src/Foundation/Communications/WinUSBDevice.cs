using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace Valmebex.Communications.USB
{
    /// <summary>
    /// One opened WinUSB device (winusb.dll) with its bulk IN and bulk OUT pipes.
    /// </summary>
    public class WinUSBDevice
    {
        /// <summary>
        /// A bulk read that gets nothing within this time returns with no bytes.
        /// </summary>
        private const uint READ_TIMEOUT_MS = 250;

        private const uint GENERIC_READ = 0x80000000;
        private const uint GENERIC_WRITE = 0x40000000;
        private const uint FILE_SHARE_READ_WRITE = 0x3;
        private const uint OPEN_EXISTING = 3;
        private const uint FILE_ATTRIBUTE_NORMAL = 0x80;
        private const uint FILE_FLAG_OVERLAPPED = 0x40000000;
        private const uint PIPE_TRANSFER_TIMEOUT = 0x03;
        private const int ERROR_SEM_TIMEOUT = 121;
        private const int UsbdPipeTypeBulk = 2;

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct USB_INTERFACE_DESCRIPTOR
        {
            public byte bLength;
            public byte bDescriptorType;
            public byte bInterfaceNumber;
            public byte bAlternateSetting;
            public byte bNumEndpoints;
            public byte bInterfaceClass;
            public byte bInterfaceSubClass;
            public byte bInterfaceProtocol;
            public byte iInterface;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct WINUSB_PIPE_INFORMATION
        {
            public int PipeType;
            public byte PipeId;
            public ushort MaximumPacketSize;
            public byte Interval;
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern SafeFileHandle CreateFile(string fileName, uint desiredAccess, uint shareMode, IntPtr securityAttributes, uint creationDisposition, uint flags, IntPtr template);

        [DllImport("winusb.dll", SetLastError = true)]
        private static extern bool WinUsb_Initialize(SafeFileHandle deviceHandle, out IntPtr interfaceHandle);

        [DllImport("winusb.dll", SetLastError = true)]
        private static extern bool WinUsb_Free(IntPtr interfaceHandle);

        [DllImport("winusb.dll", SetLastError = true)]
        private static extern bool WinUsb_QueryInterfaceSettings(IntPtr interfaceHandle, byte alternateInterfaceNumber, out USB_INTERFACE_DESCRIPTOR descriptor);

        [DllImport("winusb.dll", SetLastError = true)]
        private static extern bool WinUsb_QueryPipe(IntPtr interfaceHandle, byte alternateInterfaceNumber, byte pipeIndex, out WINUSB_PIPE_INFORMATION pipeInformation);

        [DllImport("winusb.dll", SetLastError = true)]
        private static extern bool WinUsb_SetPipePolicy(IntPtr interfaceHandle, byte pipeID, uint policyType, uint valueLength, ref uint value);

        [DllImport("winusb.dll", SetLastError = true)]
        private static extern bool WinUsb_ReadPipe(IntPtr interfaceHandle, byte pipeID, byte[] buffer, uint bufferLength, out uint lengthTransferred, IntPtr overlapped);

        [DllImport("winusb.dll", SetLastError = true)]
        private static extern bool WinUsb_WritePipe(IntPtr interfaceHandle, byte pipeID, byte[] buffer, uint bufferLength, out uint lengthTransferred, IntPtr overlapped);

        private SafeFileHandle m_FileHandle;
        private IntPtr m_WinUsbHandle = IntPtr.Zero;
        private byte m_BulkInPipe;
        private byte m_BulkOutPipe;

        /// <summary>
        /// The device path the device was opened on.
        /// </summary>
        public String Path { get; private set; }

        /// <summary>
        /// A device on <paramref name="path"/>; InitialiseDevice opens it.
        /// </summary>
        protected WinUSBDevice(String path)
        {
            Path = path;
        }

        /// <summary>
        /// True when the device path carries the vendor and product IDs asked for ("vid_xxxx", "pid_xxxx").
        /// A null or empty ID is not checked.
        /// </summary>
        public static bool CheckIDs(String path, String vendorID, String productID)
        {
            String lowerPath = path.ToLowerInvariant();
            return (String.IsNullOrEmpty(vendorID) || lowerPath.Contains("vid_" + vendorID.ToLowerInvariant()))
                && (String.IsNullOrEmpty(productID) || lowerPath.Contains("pid_" + productID.ToLowerInvariant()));
        }

        /// <summary>
        /// Opens the device on <paramref name="path"/> and finds its bulk pipes. Returns null when it cannot be opened (yet).
        /// </summary>
        public static WinUSBDevice InitialiseDevice(String path)
        {
            WinUSBDevice device = new WinUSBDevice(path);
            try
            {
                device.m_FileHandle = CreateFile(path, GENERIC_READ | GENERIC_WRITE, FILE_SHARE_READ_WRITE, IntPtr.Zero, OPEN_EXISTING, FILE_ATTRIBUTE_NORMAL | FILE_FLAG_OVERLAPPED, IntPtr.Zero);
                if (device.m_FileHandle.IsInvalid || !WinUsb_Initialize(device.m_FileHandle, out device.m_WinUsbHandle))
                {
                    device.Close();
                    return null;
                }
                USB_INTERFACE_DESCRIPTOR descriptor;
                if (WinUsb_QueryInterfaceSettings(device.m_WinUsbHandle, 0, out descriptor))
                {
                    for (byte i = 0; i < descriptor.bNumEndpoints; i++)
                    {
                        WINUSB_PIPE_INFORMATION pipe;
                        if (WinUsb_QueryPipe(device.m_WinUsbHandle, 0, i, out pipe) && pipe.PipeType == UsbdPipeTypeBulk)
                        {
                            // Bit 7 of the endpoint address marks an IN pipe.
                            if ((pipe.PipeId & 0x80) != 0)
                            {
                                device.m_BulkInPipe = pipe.PipeId;
                            }
                            else
                            {
                                device.m_BulkOutPipe = pipe.PipeId;
                            }
                        }
                    }
                }
                uint timeout = READ_TIMEOUT_MS;
                if (device.m_BulkInPipe == 0 || device.m_BulkOutPipe == 0
                    || !WinUsb_SetPipePolicy(device.m_WinUsbHandle, device.m_BulkInPipe, PIPE_TRANSFER_TIMEOUT, 4, ref timeout))
                {
                    device.Close();
                    return null;
                }
                return device;
            }
            catch (DllNotFoundException)
            {
                return null;
            }
            catch (EntryPointNotFoundException)
            {
                return null;
            }
        }

        /// <summary>
        /// Writes <paramref name="data"/> to the bulk OUT pipe.
        /// </summary>
        public virtual bool WritePipe(byte[] data, ref long bytesWritten)
        {
            uint written;
            bool success = WinUsb_WritePipe(m_WinUsbHandle, m_BulkOutPipe, data, (uint)data.Length, out written, IntPtr.Zero);
            bytesWritten = written;
            return success;
        }

        /// <summary>
        /// Reads what the bulk IN pipe holds into <paramref name="buffer"/>. A read that times out succeeds with no bytes;
        /// false means the transfer failed.
        /// </summary>
        public virtual bool ReadPipe(byte[] buffer, ref long bytesRead)
        {
            uint read;
            bool success = WinUsb_ReadPipe(m_WinUsbHandle, m_BulkInPipe, buffer, (uint)buffer.Length, out read, IntPtr.Zero);
            bytesRead = read;
            return success || Marshal.GetLastWin32Error() == ERROR_SEM_TIMEOUT;
        }

        /// <summary>
        /// Releases the WinUSB interface and the device handle.
        /// </summary>
        public virtual void Close()
        {
            if (m_WinUsbHandle != IntPtr.Zero)
            {
                WinUsb_Free(m_WinUsbHandle);
                m_WinUsbHandle = IntPtr.Zero;
            }
            if (m_FileHandle != null)
            {
                m_FileHandle.Dispose();
                m_FileHandle = null;
            }
        }
    }
}
