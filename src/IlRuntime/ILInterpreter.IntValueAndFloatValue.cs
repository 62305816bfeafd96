/*
 * IntValue and FloatValue are the interpreter's 32-bit integer and floating-point stack entries.
 * Each keeps one payload plus a StackType tag, and the tag, not the payload's width, says which
 * reading of the bits is meant. The constructors set Kind, which the shared kind tests read, and
 * set the tag. Attach and Assign copy both from an entry of the same class, and Duplicate builds a
 * fresh entry with the same tag. ConvertTo maps a requested StackType onto the As conversions.
 * FloatValue carries the whole conversion set (unchecked, checked and native-width), and each of
 * its conversions returns a new entry rather than changing this one.
 */
using System;

namespace IlRuntime
{
    internal partial class ILInterpreter
    {
        private partial class IntValue : StackOperand
        {
            /// <summary>
            /// The 32 payload bits. Bits32 overlays every integer view at offset 0, so a uint
            /// written here reads back through Int32Value with the same bits, e.g. 4294967295 as
            /// -1.
            /// </summary>
            public Bits32 Parts;
            /// <summary>
            /// Set by every constructor here and copied along with Parts by Attach and Duplicate,
            /// so the reading of the bits travels with them.
            /// </summary>
            public StackType TypeTag;

            public IntValue(int value) : this(value, StackType.Int32)
            {
            }

            /// <summary>
            /// A uint is stored through the unsigned view and tagged UInt32, so it can be told
            /// apart from an int with the same bits.
            /// </summary>
            public IntValue(uint value) : this(value, StackType.UInt32)
            {
            }

            /// <summary>
            /// Stores the signed bits under the given type tag; GetValue later reads the view that
            /// matches the tag.
            /// </summary>
            public IntValue(int value, StackType type)
            {
                // Kind marks the entry as a 32-bit integer for the kind tests, whatever the tag
                // says.
                Kind = HandleKind.Integer;
                Parts.Int32Value = value;
                TypeTag = type;
            }

            /// <summary>
            /// Writing UInt32Value fills all 32 bits, so the signed view sees e.g. 2147483648 as
            /// -2147483648; only the tag records that it was unsigned.
            /// </summary>
            public IntValue(uint value, StackType type)
            {
                Kind = HandleKind.Integer;
                Parts.UInt32Value = value;
                TypeTag = type;
            }

            /// <summary>
            /// true becomes 1 and false becomes 0 under the Boolean tag, so IsZero and IsNonZero
            /// answer for a bool too.
            /// </summary>
            public IntValue(bool value) : this(value ? 1 : 0, StackType.Boolean)
            {
            }

            /// <summary>
            /// Copies the payload and the type tag from another IntValue, as LongValue does.
            /// </summary>
            internal override void Attach(StackValue other)
            {
                // The casts mean other must be an IntValue; any other class of entry throws
                // InvalidCastException here. Parts is a struct, so the payload is copied and later
                // writes to other do not reach this entry.
                Parts = ((IntValue)other).Parts;
                TypeTag = ((IntValue)other).TypeTag;
            }

            internal override void Assign(StackValue other)
            {
                // For a plain integer Assign and Attach do the same; in FieldReference, by
                // contrast, Attach can rebind.
                Attach(other);
            }

            public override StackOperand Duplicate()
            {
                // Passing the signed view loses nothing: all 32 bits carry over and the tag is
                // kept, so a UInt32 holding 4294967295 comes back as the same bits, still tagged
                // UInt32.
                return new IntValue(Parts.Int32Value, TypeTag);
            }

            public override bool IsZero()
            {
                // Tests all 32 bits at once, whatever the tag, so Boolean false and Byte 0 are
                // both zero here.
                return Parts.Int32Value == 0;
            }

            public override bool IsNonZero()
            {
                return !IsZero();
            }

            public override StackValue ConvertTo(StackType type)
            {
                // Only the integer tags are listed, each routed to its As conversion; Float32,
                // Float64 and the native and pointer tags fall to the default and throw.
                switch (type)
                {
                    case StackType.Int64:
                        return AsInt64();
                    case StackType.UInt64:
                        return AsUInt64();
                    case StackType.Boolean:
                        return AsBoolean();
                    case StackType.Char:
                        return AsChar();
                    case StackType.SByte:
                        return AsSByte();
                    case StackType.Byte:
                        return AsByte();
                    case StackType.Int16:
                        return AsInt16();
                    case StackType.UInt16:
                        return AsUInt16();
                    case StackType.Int32:
                        return AsInt32();
                    case StackType.UInt32:
                        return AsUInt32();
                    default:
                        throw new Exception(ArithmeticFault.InvalidConversion.ToString());
                }
            }
        }

        private partial class FloatValue : StackOperand
        {
            /// <summary>
            /// Held as a double even for a float, since a float widens to double exactly; TypeTag
            /// remembers that it began as Float32.
            /// </summary>
            public double Value;
            public StackType TypeTag;

            /// <summary>
            /// Tagged Float32, which Duplicate and GetValue read to narrow the value back to float.
            /// </summary>
            public FloatValue(float value)
            {
                Kind = HandleKind.Float;
                Value = value;
                TypeTag = StackType.Float32;
            }

            public FloatValue(double value)
            {
                Kind = HandleKind.Float;
                Value = value;
                TypeTag = StackType.Float64;
            }

            internal override void Attach(StackValue other)
            {
                // Both casts require other to be a FloatValue. The value and its tag are copied
                // together, so a Float32 source keeps this entry narrow.
                Value = ((FloatValue)other).Value;
                TypeTag = ((FloatValue)other).TypeTag;
            }

            internal override void Assign(StackValue other)
            {
                Attach(other);
            }

            public override StackOperand Duplicate()
            {
                // The float constructor is picked again so the copy keeps the Float32 tag; the
                // cast rounds Value to float precision.
                if (TypeTag == StackType.Float32)
                {
                    return new FloatValue((float)Value);
                }
                return new FloatValue(Value);
            }

            public override bool IsZero()
            {
                // -0.0 compares equal to 0.0 and so counts as zero, while NaN equals nothing and
                // so counts as nonzero.
                return Value == 0.0;
            }

            public override bool IsNonZero()
            {
                return !IsZero();
            }

            internal override bool IsTrue()
            {
                // A float is true when nonzero, so NaN is true and -0.0 is false.
                return IsNonZero();
            }

            public override IntValue AsBoolean()
            {
                // The result is a Boolean IntValue holding 1 or 0, built through the bool
                // constructor.
                return new IntValue(IsNonZero());
            }

            public override StackValue ConvertTo(StackType type)
            {
                // Every integer tag and both float tags are listed; Char and the native and
                // pointer tags reach the default and throw.
                switch (type)
                {
                    case StackType.Float32:
                        return AsSingle();
                    case StackType.Float64:
                        return AsDouble();
                    case StackType.Boolean:
                        return AsBoolean();
                    case StackType.SByte:
                        return AsSByte();
                    case StackType.Byte:
                        return AsByte();
                    case StackType.Int16:
                        return AsInt16();
                    case StackType.UInt16:
                        return AsUInt16();
                    case StackType.Int32:
                        return AsInt32();
                    case StackType.UInt32:
                        return AsUInt32();
                    case StackType.Int64:
                        return AsInt64();
                    case StackType.UInt64:
                        return AsUInt64();
                    default:
                        throw new Exception(ArithmeticFault.InvalidConversion.ToString());
                }
            }

            /// <summary>
            /// With no useful type asked for, TypeTag decides whether a float or a double is boxed.
            /// </summary>
            internal override object GetValue(Type type)
            {
                // A by-ref parameter type such as float& is reduced to its element type, so a
                // value passed to a ref or out float is boxed as a float.
                if (type != null && type.IsByRef)
                {
                    type = type.GetElementType();
                }
                if (type == null || type == typeof(object))
                {
                    if (TypeTag == StackType.Float32)
                    {
                        return (float)Value;
                    }
                    return Value;
                }
                // An explicit float request narrows even a Float64 entry, rounding it to float
                // precision. Any type other than float, double or object reaches the throw below,
                // so a double is never boxed as, say, an int here.
                if (type == typeof(float))
                {
                    return (float)Value;
                }
                if (type == typeof(double))
                {
                    return Value;
                }
                throw new InvalidStackException();
            }

            public override IntValue AsSByte()
            {
                // Unchecked: the double is truncated toward zero, e.g. -2.9 becomes -2, and the
                // sbyte is then sign-extended into the 32-bit payload.
                return new IntValue((int)(sbyte)Value, StackType.SByte);
            }

            public override IntValue AsByte()
            {
                // Truncated to a byte, then zero-extended through the unsigned constructor, so the
                // upper 24 bits are clear.
                return new IntValue((uint)(byte)Value, StackType.Byte);
            }

            public override IntValue AsInt16()
            {
                return new IntValue((int)(short)Value, StackType.Int16);
            }

            public override IntValue AsUInt16()
            {
                // Like AsByte, the 16-bit result is zero-extended through uint rather than
                // sign-extended.
                return new IntValue((uint)(ushort)Value, StackType.UInt16);
            }

            public override IntValue AsInt32()
            {
                // Truncation toward zero, e.g. 7.99 gives 7 and -7.99 gives -7.
                return new IntValue((int)Value, StackType.Int32);
            }

            public override IntValue AsUInt32()
            {
                return new IntValue((uint)Value, StackType.UInt32);
            }

            public override LongValue AsInt64()
            {
                return new LongValue((long)Value, StackType.Int64);
            }

            public override LongValue AsUInt64()
            {
                // Values from 2^63 upward are converted too, because the target is ulong rather
                // than long.
                return new LongValue((ulong)Value, StackType.UInt64);
            }

            /// <summary>
            /// A float has no signed or unsigned reading, so each To form is its As form.
            /// </summary>
            public override IntValue ToSByte()
            {
                return AsSByte();
            }

            public override IntValue ToInt16()
            {
                return AsInt16();
            }

            public override IntValue ToInt32()
            {
                return AsInt32();
            }

            public override LongValue ToInt64()
            {
                return AsInt64();
            }

            public override IntValue ToByte()
            {
                return AsByte();
            }

            public override IntValue ToUInt16()
            {
                return AsUInt16();
            }

            public override IntValue ToUInt32()
            {
                return AsUInt32();
            }

            public override LongValue ToUInt64()
            {
                return AsUInt64();
            }

            public override IntValue AsSByteChecked()
            {
                // The checked forms throw OverflowException when the truncated value does not fit
                // the target, NaN included; e.g. 255.9 to byte gives 255, while 256.0 throws.
                return new IntValue((int)checked((sbyte)Value), StackType.SByte);
            }

            public override IntValue ToSByteChecked()
            {
                return AsSByteChecked();
            }

            public override IntValue AsInt16Checked()
            {
                return new IntValue((int)checked((short)Value), StackType.Int16);
            }

            public override IntValue ToInt16Checked()
            {
                return AsInt16Checked();
            }

            public override IntValue AsInt32Checked()
            {
                return new IntValue(checked((int)Value), StackType.Int32);
            }

            public override IntValue ToInt32Checked()
            {
                return AsInt32Checked();
            }

            public override LongValue AsInt64Checked()
            {
                return new LongValue(checked((long)Value), StackType.Int64);
            }

            public override LongValue ToInt64Checked()
            {
                return AsInt64Checked();
            }

            public override IntValue AsByteChecked()
            {
                // The byte and ushort results go through the int constructor; for values within
                // their range the bits match what the uint constructor would store.
                return new IntValue((int)checked((byte)Value), StackType.Byte);
            }

            public override IntValue ToByteChecked()
            {
                return AsByteChecked();
            }

            public override IntValue AsUInt16Checked()
            {
                return new IntValue((int)checked((ushort)Value), StackType.UInt16);
            }

            public override IntValue ToUInt16Checked()
            {
                return AsUInt16Checked();
            }

            public override IntValue AsUInt32Checked()
            {
                return new IntValue(checked((uint)Value), StackType.UInt32);
            }

            public override IntValue ToUInt32Checked()
            {
                return AsUInt32Checked();
            }

            public override LongValue AsUInt64Checked()
            {
                return new LongValue(checked((ulong)Value), StackType.UInt64);
            }

            public override LongValue ToUInt64Checked()
            {
                return AsUInt64Checked();
            }

            public override FloatValue AsSingle()
            {
                // Rounds to float precision and returns a Float32 entry; a double beyond float
                // range becomes infinity.
                return new FloatValue((float)Value);
            }

            public override FloatValue AsDouble()
            {
                return new FloatValue(Value);
            }

            public override FloatValue ToDouble()
            {
                // Same as AsDouble: even a Float32 entry comes back tagged Float64.
                return new FloatValue(Value);
            }

            public override NativePointerValue AsIntPtr()
            {
                // The native width follows the process. With 8-byte pointers the 64-bit path is
                // taken; otherwise the value is truncated to int32 and sign-extended to long. E.g.
                // -3.5 gives -3 on either path.
                if (IntPtr.Size == 8)
                {
                    return new NativePointerValue(AsInt64().Bits.Int64Value);
                }
                return new NativePointerValue((long)AsInt32().Parts.Int32Value);
            }

            public override NativePointerValue AsUIntPtr()
            {
                // On the 32-bit path the uint is zero-extended, so 4294967295.0 stays 4294967295
                // rather than becoming -1.
                if (IntPtr.Size == 8)
                {
                    return new NativePointerValue(AsUInt64().Bits.UInt64Value);
                }
                return new NativePointerValue((ulong)AsUInt32().Parts.UInt32Value);
            }

            public override NativePointerValue ToIntPtrChecked()
            {
                // Only the check that matches the process width runs, so 3000000000.0 throws in a
                // 32-bit process but fits in a 64-bit one.
                if (IntPtr.Size == 8)
                {
                    return new NativePointerValue(AsInt64Checked().Bits.Int64Value);
                }
                return new NativePointerValue((long)AsInt32Checked().Parts.Int32Value);
            }
        }
    }
}
