/*
 * Hands out fixed-size slices of one large byte array instead of separate arrays. Setup allocates
 * the array and must run before GetBlock. Freed offsets are reused first, and only then is new
 * space carved off the end.
 */
using System;
using System.Collections.Concurrent;

namespace Arcane.Engine.Tools
{
    public sealed class BufferManager
    {
        public const Int32 DefaultBlockSize = 16384; //16KB

        private Byte[] FullBuffer;
        private Int32 FullBufferIndex = 0;
        private ConcurrentQueue<Int32> FreeIndexes;
        private Object ThreadLocker;

        public Int32 MaxBlocks { get; private set; }
        public Int32 BlockSize { get; private set; }
        public Int32 FullBufferSize { get; private set; }

        public BufferManager(Int32 MaxBlocks, Int32 BlockSize = DefaultBlockSize)
        {
            this.MaxBlocks = MaxBlocks;
            this.BlockSize = BlockSize;

            FreeIndexes = new ConcurrentQueue<Int32>();
            ThreadLocker = new Object();
        }

        public Boolean Setup()
        {
            try
            {
                // For example, 4 blocks of 16384 bytes give a 65536-byte array; the catch turns a
                // failed allocation into false.
                FullBufferSize = MaxBlocks * BlockSize;
                FullBuffer = new Byte[FullBufferSize];

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Block is always the shared array, so callers must stay within BlockOffset to BlockOffset
        /// + BlockSize. With 4 blocks the offsets go 0, 16384, 32768, 49152, and a fifth call
        /// returns false unless one was freed.
        /// </summary>
        public Boolean GetBlock(out Byte[] Block, out Int32 BlockOffset)
        {
            Block = FullBuffer;
            BlockOffset = 0;

            if (!FreeIndexes.TryDequeue(out BlockOffset))
            {
                lock (ThreadLocker)
                {
                    if (FullBufferSize - FullBufferIndex < BlockSize)
                    {
                        return false;
                    }

                    BlockOffset = FullBufferIndex;
                    FullBufferIndex += BlockSize;
                }
            }

            return true;
        }

        public void FreeBlock(Int32 BlockOffset)
        {
            FreeIndexes.Enqueue(BlockOffset);
        }
    }
}
