// Stand-in for FluorineFx.AMF3.ArrayCollection and FluorineFx.AMF3.ByteArray, the AMF3 types the gateway sends to a
// Flash client as mx.collections.ArrayCollection and flash.utils.ByteArray. Only what callers use: a list of objects,
// and bytes written into a buffer and read back.
using System;
using System.Collections;
using System.IO;

namespace FluorineFx.AMF3
{
    /// <summary>An ordered list of objects (Add, Count, the indexer and enumeration come from ArrayList).</summary>
    public class ArrayCollection : ArrayList
    {
    }

    /// <summary>A growing byte buffer.</summary>
    public class ByteArray
    {
        private MemoryStream m_Stream = new MemoryStream();

        public void WriteBytes(byte[] bytes, int offset, int length)
        {
            m_Stream.Write(bytes, offset, length);
        }

        /// <summary>The bytes written so far.</summary>
        public byte[] ToArray()
        {
            return m_Stream.ToArray();
        }
    }
}
