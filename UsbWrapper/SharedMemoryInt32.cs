/*
 * Maps a named block of Int32 slots that any process can open by the same name, and reads and
 * writes single slots through a raw pointer. The constructor checks its arguments and maps the
 * block at once. AlreadyExisted reports whether an earlier opener created the block, and
 * Initialised reports whether mapping succeeded. If creating the mapping returns no handle, the
 * buffer stays null: Read returns 0, and Write and Clear do nothing. Dispose unmaps the view and
 * closes the mapping.
 */
using System;

namespace UsbWrapper
{
    public class SharedMemoryInt32 : IDisposable
    {
        public unsafe SharedMemoryInt32(string sharedName, int size)
        {
            this.mappingHandle = System.IntPtr.Zero;
            this.buffer = null;
            // Size counts Int32 slots, not bytes, but it must still be a multiple of 4. For
            // example, 1000 passes, maps 4000 bytes and allows offsets 0 to 999, while 1001 or
            // 1000004 throws.
            if ((size % 4) != 0)
            {
                throw new System.ArgumentException("Size is not a multiple of 4.");
            }
            if (string.IsNullOrEmpty(sharedName))
            {
                throw new System.ArgumentException("SharedName is null or empty.");
            }
            if ((size <= 0) || (size > 1000000))
            {
                throw new System.ArgumentException("Size is less than or equal to zero or too large.");
            }
            this.sharedName = sharedName;
            this.size = size;
            this.disposed = false;
            this.MapObject();
        }

        public int Size
        {
            get
            {
                return this.size;
            }
        }

        public bool AlreadyExisted
        {
            get
            {
                return this.alreadyExisted;
            }
        }

        public bool Initialised
        {
            get
            {
                return this.initialised;
            }
        }

        /// <summary>
        /// Opens the same name twice in one process. It checks that the second opener sees the
        /// existing mapping and that writes through one view appear through the other, since both
        /// views address the same pages.
        /// </summary>
        public static bool Test()
        {
            SharedMemoryInt32 first = new SharedMemoryInt32("MyFileMappingObject", 1000);
            SharedMemoryInt32 second = new SharedMemoryInt32("MyFileMappingObject", 1000);
            if (first.AlreadyExisted || !second.AlreadyExisted)
            {
                return false;
            }
            first.Write(0, 0x6f);
            if (second.Read(0) != 0x6f)
            {
                return false;
            }
            first.Write(300, 0x159);
            if (second.Read(300) != 0x159)
            {
                return false;
            }
            first.Dispose();
            second.Dispose();
            return true;
        }

        /// <summary>
        /// Zeroes Size slots, which is Size * 4 bytes.
        /// </summary>
        public unsafe void Clear()
        {
            if (this.buffer != null)
            {
                for (int i = 0; i < this.Size; i++)
                {
                    this.buffer[i] = 0;
                }
            }
        }

        /// <summary>
        /// Offsets are slot indexes from 0 to Size - 1; an out-of-range offset throws only when a
        /// buffer exists.
        /// </summary>
        public virtual unsafe int Read(int offset)
        {
            if (this.buffer == null)
            {
                return 0;
            }
            if ((offset < 0) || (offset >= this.Size))
            {
                throw new System.ArgumentOutOfRangeException("offset", "Offset is out of range");
            }
            return this.buffer[offset];
        }

        public virtual unsafe void Write(int offset, int data)
        {
            if (this.buffer != null)
            {
                if ((offset < 0) || (offset >= this.Size))
                {
                    throw new System.ArgumentOutOfRangeException("offset", "Offset is out of range");
                }
                this.buffer[offset] = data;
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only a call with disposing true unmaps, and the disposed flag keeps a second Dispose
        /// from unmapping again.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed && disposing)
            {
                this.UnmapObject();
                this.disposed = true;
            }
        }

        /// <summary>
        /// Copies the float's four bytes into an int unchanged, giving its IEEE 754 bit pattern:
        /// 1.0f becomes 0x3F800000.
        /// </summary>
        protected static unsafe int FloatToInt32(float src)
        {
            byte* numPtr = (byte*)&src;
            int num = 0;
            byte* numPtr2 = (byte*)&num;
            *numPtr2 = *numPtr;
            numPtr2[1] = numPtr[1];
            numPtr2[2] = numPtr[2];
            numPtr2[3] = numPtr[3];
            return num;
        }

        private unsafe void MapObject()
        {
            // Protection 4 is PAGE_READWRITE, and the maximum size is Size * 4 bytes with a high
            // word of 0. A zero return leaves the object unmapped without throwing.
            this.mappingHandle = Interop.NativeMethods.CreateFileMapping(Interop.NativeMethods.InvalidHandleValue, System.IntPtr.Zero, 4, 0, (uint)(this.size * 4), this.sharedName);
            if (this.mappingHandle != System.IntPtr.Zero)
            {
                // 0xb7 is ERROR_ALREADY_EXISTS, which CreateFileMapping sets when the name was
                // already in use; the marshaller keeps it for this call, before MapViewOfFile.
                if (System.Runtime.InteropServices.Marshal.GetLastWin32Error() == 0xb7)
                {
                    this.alreadyExisted = true;
                }
                // Access 6 is FILE_MAP_READ | FILE_MAP_WRITE, and a length of 0 maps the whole
                // block.
                this.buffer = (int*)Interop.NativeMethods.MapViewOfFile(this.mappingHandle, 6, 0, 0, 0).ToPointer();
                if (this.buffer == null)
                {
                    throw new System.Exception("Failed to memory map shared memory in MapObject.");
                }
                this.initialised = true;
            }
        }

        private unsafe void UnmapObject()
        {
            if (this.buffer != null)
            {
                Interop.NativeMethods.UnmapViewOfFile(new System.IntPtr(this.buffer));
                Interop.NativeMethods.CloseHandle(this.mappingHandle);
            }
        }

        private readonly int size;
        private readonly string sharedName;
        private bool alreadyExisted;
        private bool initialised;
        private bool disposed;
        private System.IntPtr mappingHandle;
        private unsafe int* buffer;
    }
}
