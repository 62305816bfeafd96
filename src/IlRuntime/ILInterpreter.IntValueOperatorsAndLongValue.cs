/*
 * Implements the int32 stack operand's arithmetic, bitwise, shift, equality and ordering
 * operators, and the int64 operand's storage, copying, zero tests, conversions and boxing. Each
 * IntValue binary operator first unwraps a container operand, computes the result itself when the
 * other side is also int32, and otherwise hands the work to NativePointerValue with this value as
 * the argument. Because the native int side becomes the receiver, non-commutative operations call
 * a "From" method and comparisons call the mirrored test, so operand order is kept. Any other
 * operand kind raises InvalidStackException. LongValue keeps its number in a Bits64 field plus a
 * StackType tag, and the tag picks the signed or unsigned reading when testing for zero or boxing.
 */
using System;

namespace IlRuntime
{
    internal partial class ILInterpreter
    {
        private partial class IntValue : StackOperand
        {
            public override StackValue MultiplyCheckedUnsigned(StackValue other)
            {
                // Containers are unwrapped first so that the int32 and native int tests below see
                // the held value, not the holder. Every binary operator in this class follows the
                // same order.
                if (other.IsContainer())
                {
                    other = other.Unwrap();
                }
                if (other.IsInt32())
                {
                    // Both sides are read as uint and multiplied in a checked context, so a
                    // product above uint.MaxValue throws OverflowException: 65536 * 65536 =
                    // 4294967296 throws, while 65535 * 65537 = 4294967295 fits exactly.
                    return new IntValue(checked(Parts.UInt32Value * ((IntValue)other).Parts.UInt32Value));
                }
                if (other.IsNativeInt())
                {
                    // Multiplication is commutative, so the native int operand can receive this
                    // value directly, with no From variant. The native side then decides the width
                    // of the result.
                    return ((NativePointerValue)other).MultiplyCheckedUnsigned(this);
                }
                // Any operand that is neither an int32 nor a native int, even after
                // unwrapping, is not a valid stack operand here.
                throw new InvalidStackException();
            }

            public override StackValue Divide(StackValue other)
            {
                if (other.IsContainer())
                {
                    other = other.Unwrap();
                }
                if (other.IsInt32())
                {
                    // Signed division truncates toward zero, so -7 / 2 gives -3. A zero divisor
                    // throws DivideByZeroException from the C# operator itself.
                    return new IntValue(Parts.Int32Value / ((IntValue)other).Parts.Int32Value);
                }
                if (other.IsNativeInt())
                {
                    // The call is made on the divisor, so DivideFrom is used to keep this value as
                    // the dividend.
                    return ((NativePointerValue)other).DivideFrom(this);
                }
                throw new InvalidStackException();
            }

            public override StackValue DivideUnsigned(StackValue other)
            {
                if (other.IsContainer())
                {
                    other = other.Unwrap();
                }
                if (other.IsInt32())
                {
                    // The unsigned view changes the result for large values: 4294967295 / 2 gives
                    // 2147483647 here. A zero divisor still throws DivideByZeroException.
                    return new IntValue(Parts.UInt32Value / ((IntValue)other).Parts.UInt32Value);
                }
                if (other.IsNativeInt())
                {
                    return ((NativePointerValue)other).DivideUnsignedFrom(this);
                }
                throw new InvalidStackException();
            }

            public override StackValue Remainder(StackValue other)
            {
                if (other.IsContainer())
                {
                    other = other.Unwrap();
                }
                if (other.IsInt32())
                {
                    // The C# remainder takes the sign of the dividend, so -7 % 2 gives -1 and 7 %
                    // -2 gives 1. A zero divisor throws DivideByZeroException.
                    return new IntValue(Parts.Int32Value % ((IntValue)other).Parts.Int32Value);
                }
                if (other.IsNativeInt())
                {
                    // RemainderFrom keeps this value as the dividend even though the native int
                    // operand is the receiver.
                    return ((NativePointerValue)other).RemainderFrom(this);
                }
                throw new InvalidStackException();
            }

            public override StackValue RemainderUnsigned(StackValue other)
            {
                if (other.IsContainer())
                {
                    other = other.Unwrap();
                }
                if (other.IsInt32())
                {
                    // The remainder is taken on the uint views, so 4294967295 % 10 gives 5. A zero
                    // divisor throws.
                    return new IntValue(Parts.UInt32Value % ((IntValue)other).Parts.UInt32Value);
                }
                if (other.IsNativeInt())
                {
                    return ((NativePointerValue)other).RemainderUnsignedFrom(this);
                }
                throw new InvalidStackException();
            }

            public override StackValue And(StackValue other)
            {
                if (other.IsContainer())
                {
                    other = other.Unwrap();
                }
                if (other.IsInt32())
                {
                    return new IntValue(Parts.Int32Value & ((IntValue)other).Parts.Int32Value);
                }
                if (other.IsNativeInt())
                {
                    // And, Or and Xor are commutative, so the native int operand is called with
                    // this value and no From variant is needed.
                    return ((NativePointerValue)other).And(this);
                }
                throw new InvalidStackException();
            }

            public override StackValue Or(StackValue other)
            {
                if (other.IsContainer())
                {
                    other = other.Unwrap();
                }
                if (other.IsInt32())
                {
                    return new IntValue(Parts.Int32Value | ((IntValue)other).Parts.Int32Value);
                }
                if (other.IsNativeInt())
                {
                    return ((NativePointerValue)other).Or(this);
                }
                throw new InvalidStackException();
            }

            public override StackValue Not()
            {
                // Not is unary, so there is nothing to unwrap. The bitwise complement maps 0 to -1
                // and 5 to -6.
                return new IntValue(~Parts.Int32Value);
            }

            public override StackValue Xor(StackValue other)
            {
                if (other.IsContainer())
                {
                    other = other.Unwrap();
                }
                if (other.IsInt32())
                {
                    return new IntValue(Parts.Int32Value ^ ((IntValue)other).Parts.Int32Value);
                }
                if (other.IsNativeInt())
                {
                    return ((NativePointerValue)other).Xor(this);
                }
                throw new InvalidStackException();
            }

            public override StackValue ShiftLeft(StackValue other)
            {
                if (other.IsContainer())
                {
                    other = other.Unwrap();
                }
                if (other.IsInt32())
                {
                    // C# masks an int shift count to its low five bits. A count of 33 therefore
                    // shifts by 1, a count of 32 leaves the value unchanged, and -1 acts as 31.
                    return new IntValue(Parts.Int32Value << ((IntValue)other).Parts.Int32Value);
                }
                if (other.IsNativeInt())
                {
                    // ShiftLeftFrom keeps this value as the number being shifted and uses the
                    // native int operand as the count.
                    return ((NativePointerValue)other).ShiftLeftFrom(this);
                }
                throw new InvalidStackException();
            }

            public override StackValue ShiftRight(StackValue other)
            {
                if (other.IsContainer())
                {
                    other = other.Unwrap();
                }
                if (other.IsInt32())
                {
                    // The shift on the signed view is arithmetic and copies the sign bit, so -8 >>
                    // 1 gives -4. The count is masked to five bits as in ShiftLeft.
                    return new IntValue(Parts.Int32Value >> ((IntValue)other).Parts.Int32Value);
                }
                if (other.IsNativeInt())
                {
                    return ((NativePointerValue)other).ShiftRightFrom(this);
                }
                throw new InvalidStackException();
            }

            public override StackValue ShiftRightUnsigned(StackValue other)
            {
                if (other.IsContainer())
                {
                    other = other.Unwrap();
                }
                if (other.IsInt32())
                {
                    // The shift on the uint view fills with zeros, so 4294967295 >> 28 gives 15.
                    // The count still comes from the signed view and is masked to its low five
                    // bits.
                    return new IntValue(Parts.UInt32Value >> ((IntValue)other).Parts.Int32Value);
                }
                if (other.IsNativeInt())
                {
                    return ((NativePointerValue)other).ShiftRightUnsignedFrom(this);
                }
                throw new InvalidStackException();
            }

            public override string ToString()
            {
                // The tag picks the printed reading. SByte, Int16, Int32 and Boolean print the
                // signed view. Every other tag, including Char, Byte, UInt16 and UInt32, prints
                // the unsigned view, so the same 32 bits can print as -1 or as 4294967295.
                switch (TypeTag)
                {
                    case StackType.SByte:
                    case StackType.Int16:
                    case StackType.Int32:
                    case StackType.Boolean:
                        return Parts.Int32Value.ToString();
                    default:
                        return Parts.UInt32Value.ToString();
                }
            }

            internal override StackValue Unwrap()
            {
                // An int32 is already a plain scalar, so unwrapping returns the same instance.
                return this;
            }

            internal override bool IsInteger()
            {
                return true;
            }

            /// <summary>
            /// The order of these tests matters. Object and container operands each handle the
            /// comparison themselves before anything is unwrapped. The IsObject branch casts to
            /// ObjectReference, so every object entry must be one.
            /// </summary>
            internal override bool IsEqual(StackValue other)
            {
                if (other.IsObject())
                {
                    return ((ObjectReference)other).IsEqual(this);
                }
                if (other.IsContainer())
                {
                    return ((IValueHolder)other).IsEqual(this);
                }
                // Only non-object, non-container operands reach this point. Unwrap still runs so
                // that all later tests see a plain scalar.
                StackValue target = other.Unwrap();
                // Values that are not integers, and int64 values, never equal an int32.
                if (!target.IsInteger())
                {
                    return false;
                }
                if (target.IsInt64())
                {
                    return false;
                }
                // Int32 values compare through the signed view only.
                if (target.IsInt32())
                {
                    return Parts.Int32Value == ((IntValue)target).Parts.Int32Value;
                }
                // The remaining integer kind is handed to NativePointerValue. The cast assumes
                // every integer that is neither int32 nor int64 is one.
                return ((NativePointerValue)target).IsEqual(this);
            }

            /// <summary>
            /// Returns null when the value is neither a StackOperand nor a container holding one,
            /// so a caller must test the result before using it.
            /// </summary>
            private static StackOperand AsIntegerScalar(StackValue value)
            {
                StackOperand operand = value as StackOperand;
                if (operand == null && value.IsContainer())
                {
                    operand = value.Unwrap() as StackOperand;
                }
                return operand;
            }

            internal override bool IsNotEqual(StackValue other)
            {
                // Unlike IsEqual, an object operand is not asked to compare here; the result is
                // false straight away.
                if (other.IsObject())
                {
                    return false;
                }
                if (other.IsContainer())
                {
                    // A container performs its own inequality test against this value, before
                    // anything is unwrapped.
                    return ((IValueHolder)other).IsNotEqual(this);
                }
                StackValue target = other.Unwrap();
                if (!target.IsInteger())
                {
                    return false;
                }
                if (target.IsInt64())
                {
                    return false;
                }
                if (target.IsInt32())
                {
                    // For two int32 operands the inequality is tested on the uint views.
                    return Parts.UInt32Value != ((IntValue)target).Parts.UInt32Value;
                }
                // As in IsEqual, any other integer kind is cast to NativePointerValue and asked
                // for the inequality.
                return ((NativePointerValue)target).IsNotEqual(this);
            }

            public override bool IsGreaterOrEqual(StackValue other)
            {
                if (other.IsContainer())
                {
                    other = other.Unwrap();
                }
                if (other.IsInt32())
                {
                    return Parts.Int32Value >= ((IntValue)other).Parts.Int32Value;
                }
                if (other.IsNativeInt())
                {
                    // The native int operand is the receiver here, so the test is mirrored: this
                    // >= other is asked as other <= this. Every ordering method below flips its
                    // operator in the same way.
                    return ((NativePointerValue)other).IsLessOrEqual(this);
                }
                throw new InvalidStackException();
            }

            public override bool IsGreaterOrEqualUnsigned(StackValue other)
            {
                if (other.IsContainer())
                {
                    other = other.Unwrap();
                }
                if (other.IsInt32())
                {
                    // The uint views order values differently from the signed ones: 4294967295 >=
                    // 1 holds here, while the signed reading of the same bits would be -1 and
                    // fail.
                    return Parts.UInt32Value >= ((IntValue)other).Parts.UInt32Value;
                }
                if (other.IsNativeInt())
                {
                    return ((NativePointerValue)other).IsLessOrEqualUnsigned(this);
                }
                throw new InvalidStackException();
            }

            public override bool IsGreaterThan(StackValue other)
            {
                if (other.IsContainer())
                {
                    other = other.Unwrap();
                }
                if (other.IsInt32())
                {
                    return Parts.Int32Value > ((IntValue)other).Parts.Int32Value;
                }
                if (other.IsNativeInt())
                {
                    // this > other is asked as other < this, so that the native int side compares
                    // with the correct operand on the left.
                    return ((NativePointerValue)other).IsLessThan(this);
                }
                throw new InvalidStackException();
            }

            public override bool IsGreaterThanUnsigned(StackValue other)
            {
                if (other.IsContainer())
                {
                    other = other.Unwrap();
                }
                if (other.IsInt32())
                {
                    return Parts.UInt32Value > ((IntValue)other).Parts.UInt32Value;
                }
                if (other.IsNativeInt())
                {
                    return ((NativePointerValue)other).IsLessThanUnsigned(this);
                }
                throw new InvalidStackException();
            }

            public override bool IsLessOrEqual(StackValue other)
            {
                if (other.IsContainer())
                {
                    other = other.Unwrap();
                }
                if (other.IsInt32())
                {
                    return Parts.Int32Value <= ((IntValue)other).Parts.Int32Value;
                }
                if (other.IsNativeInt())
                {
                    return ((NativePointerValue)other).IsGreaterOrEqual(this);
                }
                throw new InvalidStackException();
            }

            public override bool IsLessOrEqualUnsigned(StackValue other)
            {
                if (other.IsContainer())
                {
                    other = other.Unwrap();
                }
                if (other.IsInt32())
                {
                    return Parts.UInt32Value <= ((IntValue)other).Parts.UInt32Value;
                }
                if (other.IsNativeInt())
                {
                    return ((NativePointerValue)other).IsGreaterOrEqualUnsigned(this);
                }
                throw new InvalidStackException();
            }

            public override bool IsLessThan(StackValue other)
            {
                if (other.IsContainer())
                {
                    other = other.Unwrap();
                }
                if (other.IsInt32())
                {
                    return Parts.Int32Value < ((IntValue)other).Parts.Int32Value;
                }
                if (other.IsNativeInt())
                {
                    return ((NativePointerValue)other).IsGreaterThan(this);
                }
                throw new InvalidStackException();
            }

            public override bool IsLessThanUnsigned(StackValue other)
            {
                if (other.IsContainer())
                {
                    other = other.Unwrap();
                }
                if (other.IsInt32())
                {
                    return Parts.UInt32Value < ((IntValue)other).Parts.UInt32Value;
                }
                if (other.IsNativeInt())
                {
                    return ((NativePointerValue)other).IsGreaterThanUnsigned(this);
                }
                throw new InvalidStackException();
            }
        }

        private partial class LongValue : StackOperand
        {
            /// <summary>
            /// Holds the 64 bits of the value. Readers pick a signed, unsigned or narrower view of
            /// them according to TypeTag or to the type requested.
            /// </summary>
            public Bits64 Bits;
            /// <summary>
            /// Records which integer type the bits stand for. IsZero and GetValue branch on it, and
            /// it can be narrower than 64 bits when set through the constructors that take a tag.
            /// </summary>
            public StackType TypeTag;

            internal override void Attach(StackValue other)
            {
                // The cast throws InvalidCastException if other is not a LongValue. Only the bits
                // and the tag are copied; Kind is left as it is.
                Bits = ((LongValue)other).Bits;
                TypeTag = ((LongValue)other).TypeTag;
            }

            internal override void Assign(StackValue other)
            {
                // Assignment is the same as Attach here: both fields are overwritten from other.
                Attach(other);
            }

            public LongValue(long value)
            {
                Kind = HandleKind.Long;
                Bits.Int64Value = value;
                TypeTag = StackType.Int64;
            }

            public LongValue(LongValue source)
            {
                // Unlike Attach, the copy constructor also copies Kind, so the new instance
                // matches its source in all three fields.
                Kind = source.Kind;
                Bits.Int64Value = source.Bits.Int64Value;
                TypeTag = source.TypeTag;
            }

            public override StackOperand Duplicate()
            {
                // Returns a separate instance, so a later Attach or Assign on the copy leaves this
                // one unchanged.
                return new LongValue(this);
            }

            public LongValue(long value, StackType type)
            {
                // This constructor lets callers store a 64-bit value under any tag, for example
                // Int32 or Char, which GetValue later narrows when boxing.
                Kind = HandleKind.Long;
                Bits.Int64Value = value;
                TypeTag = type;
            }

            public LongValue(ulong value)
            {
                Kind = HandleKind.Long;
                Bits.UInt64Value = value;
                TypeTag = StackType.UInt64;
            }

            public LongValue(ulong value, StackType type)
            {
                Kind = HandleKind.Long;
                Bits.UInt64Value = value;
                TypeTag = type;
            }

            public override bool IsZero()
            {
                // Only the Int64 tag reads the signed view. Every other tag, including narrower
                // ones, tests all 64 bits through the unsigned view.
                if (TypeTag == StackType.Int64)
                {
                    return Bits.Int64Value == 0L;
                }
                return Bits.UInt64Value == 0UL;
            }

            public override bool IsNonZero()
            {
                // IsNonZero is defined only as the negation of IsZero, so the two can never
                // disagree.
                return !IsZero();
            }

            public override StackValue ConvertTo(StackType type)
            {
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
                    // Converting to a native int returns a copy that is still a LongValue with its
                    // original tag, not a NativePointerValue.
                    case StackType.IntPtr:
                        return Duplicate();
                    default:
                        // Any target not listed, such as floating-point types, throws a plain
                        // Exception whose message is the InvalidConversion member's string.
                        throw new Exception(ArithmeticFault.InvalidConversion.ToString());
                }
            }

            internal override object GetValue(Type type)
            {
                // A by-reference parameter type is replaced by its element type, so int& is
                // handled the same way as int.
                if (type != null && type.IsByRef)
                {
                    type = type.GetElementType();
                }
                if (type == null || type == typeof(object))
                {
                    // With no target type, or with object, the boxed CLR type follows TypeTag: an
                    // Int16 tag boxes a short and a UInt32 tag boxes a uint. A Boolean tag boxes
                    // whether the value is non-zero, and unknown tags box a long.
                    switch (TypeTag)
                    {
                        case StackType.Int64:
                            return Bits.Int64Value;
                        case StackType.UInt64:
                            return Bits.UInt64Value;
                        case StackType.Boolean:
                            return IsNonZero();
                        case StackType.SByte:
                            return Bits.SByteValue;
                        case StackType.Int16:
                            return Bits.Int16Value;
                        case StackType.Int32:
                            return Bits.Int32Value;
                        case StackType.Byte:
                            return Bits.ByteValue;
                        case StackType.UInt16:
                            return Bits.UInt16Value;
                        case StackType.UInt32:
                            return Bits.UInt32Value;
                        case StackType.Char:
                            // The char cast keeps only the low 16 bits of the Int32 view, so 65601
                            // becomes 'A' (65).
                            return (char)Bits.Int32Value;
                        default:
                            return Bits.Int64Value;
                    }
                }
                // When a concrete type is requested, the matching view is read regardless of
                // TypeTag. A value tagged Int64 can therefore be returned as a truncated int.
                if (type == typeof(int))
                {
                    return Bits.Int32Value;
                }
                if (type == typeof(uint))
                {
                    return Bits.UInt32Value;
                }
                if (type == typeof(short))
                {
                    return Bits.Int16Value;
                }
                if (type == typeof(ushort))
                {
                    return Bits.UInt16Value;
                }
                if (type == typeof(byte))
                {
                    return Bits.ByteValue;
                }
                if (type == typeof(sbyte))
                {
                    return Bits.SByteValue;
                }
                if (type == typeof(bool))
                {
                    // Any non-zero bit pattern, negative values included, becomes true.
                    return !IsZero();
                }
                if (type == typeof(long))
                {
                    return Bits.Int64Value;
                }
                if (type == typeof(ulong))
                {
                    return Bits.UInt64Value;
                }
                if (type == typeof(char))
                {
                    // This branch casts from the Int64 view; the cast to char again keeps only the
                    // low 16 bits.
                    return (char)Bits.Int64Value;
                }
                if (type.IsEnum)
                {
                    // Enum targets are built by ToEnum from this value rather than by one of the
                    // fixed views above.
                    return ToEnum(type);
                }
                // Any other requested type, such as a class, float or double, is not a valid
                // target and raises InvalidStackException.
                throw new InvalidStackException();
            }
        }
    }
}
