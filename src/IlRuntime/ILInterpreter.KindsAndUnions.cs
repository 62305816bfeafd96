using System.Runtime.InteropServices;

namespace IlRuntime
{
    internal partial class ILInterpreter
    {
        /// <summary>
        /// What a stack entry is; the kind tests of StackValue read it.
        /// </summary>
        internal enum HandleKind
        {
            Integer,
            Long,
            Float,
            NativeInt,
            NativeUInt,
            Reference,
            Object,
            String
        }

        /// <summary>
        /// The type tag of a number, which chooses the view its bits are boxed through.
        /// </summary>
        internal enum StackType
        {
            Boolean,
            Char,
            SByte,
            Byte,
            Int16,
            UInt16,
            Int32,
            UInt32,
            Int64,
            UInt64,
            NativeInt,
            NativeUInt,
            IntPtr,
            Pointer,
            Float32,
            Float64
        }

        /// <summary>
        /// The kind of a CLR type, as FromObject reads it.
        /// </summary>
        internal enum PrimitiveKind
        {
            None,
            Boolean,
            Char,
            SByte,
            Byte,
            Int16,
            UInt16,
            Int32,
            UInt32,
            Int64,
            UInt64,
            Single,
            Double,
            IntPtr,
            UIntPtr,
            String,
            Object,
            ValueType,
            Enum
        }

        /// <summary>
        /// Faults whose names serve as messages.
        /// </summary>
        internal enum ArithmeticFault
        {
            InvalidConversion,
            NullValue
        }

        /// <summary>
        /// One 64-bit value read as each integer type; every view stands at offset 0, so a narrow
        /// view reads the low bits.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        internal struct Bits64
        {
            [FieldOffset(0)] public long Int64Value;
            [FieldOffset(0)] public ulong UInt64Value;
            [FieldOffset(0)] public int Int32Value;
            [FieldOffset(0)] public uint UInt32Value;
            [FieldOffset(0)] public short Int16Value;
            [FieldOffset(0)] public ushort UInt16Value;
            [FieldOffset(0)] public sbyte SByteValue;
            [FieldOffset(0)] public byte ByteValue;
        }

        /// <summary>
        /// The 32-bit counterpart of Bits64, the payload of an IntValue.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        internal struct Bits32
        {
            [FieldOffset(0)] public int Int32Value;
            [FieldOffset(0)] public uint UInt32Value;
            [FieldOffset(0)] public short Int16Value;
            [FieldOffset(0)] public ushort UInt16Value;
            [FieldOffset(0)] public sbyte SByteValue;
            [FieldOffset(0)] public byte ByteValue;
        }
    }
}
