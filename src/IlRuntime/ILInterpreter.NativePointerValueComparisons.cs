namespace IlRuntime
{
    using System;

    internal partial class ILInterpreter
    {
        private partial class NativePointerValue : 
            StackOperand
        {
            /// <summary>
            /// this is the value and other the count; vacated bits are always filled with zeros.
            /// </summary>
            public override StackValue ShiftRightUnsigned(
                StackValue other
            ) {
                if (other.IsContainer()) {
                    other = other.Unwrap();
                }
                // C# keeps only the low 5 bits of the count for a uint and 6 for a ulong, so in a
                // 32-bit process a count of 33 shifts by 1.
                if (other.IsInt32()) {
                    // The first branch is the 32-bit one. The low 32 bits are shifted as a uint
                    // and widened, so 0xFFFFFFF0 shifted by 4 gives 0x0FFFFFFF.
                    return !(
                        IntPtr.Size == 8
                        )
                        ? new NativePointerValue(
                            (long)(AsInt32()
                            .Parts.UInt32Value >> (
                            (IntValue)other)
                            .Parts.Int32Value)
                        )
                        : new NativePointerValue(
                            AsInt64()
                            .Bits.UInt64Value >> (
                            (IntValue)other)
                            .Parts.Int32Value);
                }

                if (other.IsNativeInt()) {
                    return !(
                        IntPtr.Size == 8
                        )
                        ? new NativePointerValue(
                            (long)(AsInt32()
                            .Parts.UInt32Value >> (
                            (NativePointerValue)other)
                            .AsInt32()
                            .Parts.Int32Value)
                        )
                        : new NativePointerValue(
                            AsInt64()
                            .Bits.UInt64Value >> (
                            (NativePointerValue)other)
                            .AsInt64()
                            .Bits.Int32Value);
                }
                // A long, float or object count throws.
                throw new InvalidStackException();
            }

            /// <summary>
            /// Here other is the value and this the count. The int32 value is shifted as a uint and
            /// zero-extended, so -16 shifted by 4 gives 268435455.
            /// </summary>
            public StackValue ShiftRightUnsignedFrom(
                IntValue other
            ) {
                return new NativePointerValue(
                    (long)(other.Parts.UInt32Value >> 
                    AsInt32()
                    .Parts.Int32Value)
                );
            }

            /// <summary>
            /// Arithmetic shift of the int32 value, with the sign kept and then widened: -16
            /// shifted by 2 gives -4.
            /// </summary>
            public StackValue ShiftRightFrom(
                IntValue other
            ) {
                return new NativePointerValue(
                    (long)(other
                    .Parts.Int32Value >> 
                    AsInt64()
                    .Bits.Int32Value)
                );
            }

            /// <summary>
            /// The shift is done in 32 bits before widening, so bits pushed past bit 31 are lost. 1
            /// shifted by 31 gives -2147483648, even in a 64-bit process.
            /// </summary>
            public StackValue ShiftLeftFrom(
                IntValue other
            ) {
                return new NativePointerValue(
                    (long)(other
                    .Parts.Int32Value << 
                    AsInt64()
                    .Bits.Int32Value)
                );
            }

            public override string ToString() {
                return Inner.ToString();
            }

            /// <summary>
            /// A native int is never a container, so it unwraps to itself.
            /// </summary>
            internal override StackValue Unwrap() {
                return this;
            }

            /// <summary>
            /// Reports integer so that another native int takes the integer path in IsEqual and
            /// IsNotEqual.
            /// </summary>
            internal override bool IsInteger() {
                return true;
            }

            /// <summary>
            /// A container compares with the roles swapped. Unlike the ordering comparisons, an
            /// operand of another kind, such as a long or float, gives false rather than throwing.
            /// </summary>
            internal override bool IsEqual(
                StackValue other
            ) {
                if (other.IsObject()) return false;
                if (other.IsContainer()) return (
                    (IValueHolder)
                    other)
                    .IsEqual(
                        this
                    );
                var unwrapped = other
                    .Unwrap();
                if (unwrapped.IsInteger()) {
                    if (unwrapped.IsInt32()) {
                        // In a 32-bit process only the low 32 bits of both sides are compared. In
                        // a 64-bit process the Int32 operand is widened through its own AsInt64.
                        return !(
                            IntPtr.Size == 8)
                            ? AsInt32()
                            .Parts.Int32Value ==
                            (
                            (IntValue)other
                            )
                            .Parts.Int32Value
                            : AsInt64()
                            .Bits.Int64Value == (
                            (IntValue)other
                            )
                            .AsInt64()
                            .Bits.Int64Value;
                    };
                    // Two native ints are always compared at 64 bits, whatever the process width.
                    if (unwrapped.IsNativeInt()) {
                        return AsInt64()
                            .Bits.Int64Value == (
                            (NativePointerValue)other
                            )
                            .AsInt64()
                            .Bits.Int64Value;
                    };
                }
                return false;
            }

            /// <summary>
            /// An object operand gives false here, as it does in IsEqual. The unsigned views are
            /// compared, which for equality gives the same answer as the signed ones.
            /// </summary>
            internal override bool IsNotEqual(
                StackValue other
            ) {
                if (other.IsObject()) return false;
                if (other.IsContainer()) return (
                    (IValueHolder)
                    other)
                    .IsNotEqual(
                        this
                    );
                var unwrapped = other
                    .Unwrap();
                if (unwrapped.IsInteger()) {
                    if (unwrapped.IsInt32()) {
                        return !(
                            IntPtr.Size == 8)
                            ? AsInt32()
                            .Parts.UInt32Value != (
                            (IntValue)other
                            )
                            .Parts.UInt32Value
                            : AsInt64()
                            .Bits.UInt64Value != (
                            (IntValue)other
                            )
                            .AsInt64()
                            .Bits.UInt64Value;
                    };
                    if (unwrapped.IsNativeInt()) {
                        return AsInt64()
                            .Bits.UInt64Value != (
                            (NativePointerValue)other
                            )
                            .AsInt64()
                            .Bits.UInt64Value;
                    };
                }
                return false;
            }

            /// <summary>
            /// Signed. The first branch of each test is the 32-bit process, which compares only the
            /// low 32 bits. Any operand but an int32 or native int throws.
            /// </summary>
            public override bool IsGreaterOrEqual(
                StackValue other
            ) {
                if (other.IsContainer()) {
                    other = other.Unwrap();
                }
                if (other.IsInt32()) {
                    return !(
                        IntPtr.Size == 8
                        )
                        ? AsInt32()
                        .Parts.Int32Value >= (
                        (IntValue)other
                        )
                        .Parts.Int32Value
                        : AsInt64()
                        .Bits.Int64Value >=
                        (
                        (IntValue)other
                        )
                        .AsInt64()
                        .Bits.Int64Value;
                }

                if (other.IsNativeInt()) {
                    return !(
                        IntPtr.Size == 8
                        )
                        ? AsInt32()
                        .Parts.Int32Value >= (
                        (NativePointerValue)other
                        )
                        .AsInt32()
                        .Parts.Int32Value
                        : AsInt64()
                        .Bits.Int64Value >=
                        (
                        (NativePointerValue)other
                        )
                        .AsInt64()
                        .Bits.Int64Value;
                }
                throw new InvalidStackException();
            }

            /// <summary>
            /// Unsigned: -1 is the largest value, so -1 &gt;= 5 is true here though false in
            /// IsGreaterOrEqual.
            /// </summary>
            public override bool IsGreaterOrEqualUnsigned(
                StackValue other
            ) {
                if (other.IsContainer()) {
                    other = other.Unwrap();
                }
                if (other.IsInt32()) {
                    return !(
                        IntPtr.Size == 8
                        )
                        ? AsInt32()
                        .Parts.UInt32Value >= (
                        (IntValue)other
                        )
                        .Parts.UInt32Value
                        : AsInt64()
                        .Bits.UInt64Value >=
                        (
                        (IntValue)other
                        )
                        .AsInt64()
                        .Bits.UInt64Value;
                }

                if (other.IsNativeInt()) {
                    return !(
                        IntPtr.Size == 8
                        )
                        ? AsInt32()
                        .Parts.UInt32Value >= (
                        (NativePointerValue)other
                        )
                        .AsInt32()
                        .Parts.UInt32Value
                        : AsInt64()
                        .Bits.UInt64Value >=
                        (
                        (NativePointerValue)other
                        )
                        .AsInt64()
                        .Bits.UInt64Value;
                }
                throw new InvalidStackException();
            }

            /// <summary>
            /// Signed and strict, with the same operand rules as IsGreaterOrEqual.
            /// </summary>
            public override bool IsGreaterThan(
                StackValue other
            ) {
                if (other.IsContainer()) {
                    other = other.Unwrap();
                }
                if (other.IsInt32()) {
                    return !(
                        IntPtr.Size == 8
                        )
                        ? AsInt32()
                        .Parts.Int32Value >
                        (
                        (IntValue)other
                        )
                        .Parts.Int32Value
                        : AsInt64()
                        .Bits.Int64Value >
                        (
                        (IntValue)other
                        )
                        .AsInt64()
                        .Bits.Int64Value;
                }

                if (other.IsNativeInt()) {
                    return !(
                        IntPtr.Size == 8
                        )
                        ? AsInt32()
                        .Parts.Int32Value >
                        (
                        (NativePointerValue)other
                        )
                        .AsInt32()
                        .Parts.Int32Value
                        : AsInt64()
                        .Bits.Int64Value >
                        (
                        (NativePointerValue)other
                        )
                        .AsInt64()
                        .Bits.Int64Value;
                }
                throw new InvalidStackException();
            }

            /// <summary>
            /// Unsigned and strict: -1 &gt; 0 is true.
            /// </summary>
            public override bool IsGreaterThanUnsigned(
                StackValue other
            ) {
                if (other.IsContainer()) {
                    other = other.Unwrap();
                }
                if (other.IsInt32()) {
                    return !(
                        IntPtr.Size == 8
                        )
                        ? AsInt32()
                        .Parts.UInt32Value >
                        (
                        (IntValue)other
                        )
                        .Parts.UInt32Value
                        : AsInt64()
                        .Bits.UInt64Value >
                        (
                        (IntValue)other
                        )
                        .AsInt64()
                        .Bits.UInt64Value;
                }

                if (other.IsNativeInt()) {
                    return !(
                        IntPtr.Size == 8
                        )
                        ? AsInt32()
                        .Parts.UInt32Value >
                        (
                        (NativePointerValue)other
                        )
                        .AsInt32()
                        .Parts.UInt32Value
                        : AsInt64()
                        .Bits.UInt64Value >
                        (
                        (NativePointerValue)other
                        )
                        .AsInt64()
                        .Bits.UInt64Value;
                }
                throw new InvalidStackException();
            }

            /// <summary>
            /// Signed; throws for any operand but an int32 or native int.
            /// </summary>
            public override bool IsLessOrEqual(
                StackValue other
            ) {
                if (other.IsContainer()) {
                    other = other.Unwrap();
                }
                if (other.IsInt32()) {
                    return !(
                        IntPtr.Size == 8
                        )
                        ? AsInt32()
                        .Parts.Int32Value <=
                        (
                        (IntValue)other
                        )
                        .Parts.Int32Value
                        : AsInt64()
                        .Bits.Int64Value <=
                        (
                        (IntValue)other
                        )
                        .AsInt64()
                        .Bits.Int64Value;
                }

                if (other.IsNativeInt()) {
                    return !(
                        IntPtr.Size == 8
                        )
                        ? AsInt32()
                        .Parts.Int32Value <=
                        (
                        (NativePointerValue)other
                        )
                        .AsInt32()
                        .Parts.Int32Value
                        : AsInt64()
                        .Bits.Int64Value <=
                        (
                        (NativePointerValue)other
                        )
                        .AsInt64()
                        .Bits.Int64Value;
                }
                throw new InvalidStackException();
            }

            /// <summary>
            /// Unsigned: 5 &lt;= -1 is true.
            /// </summary>
            public override bool IsLessOrEqualUnsigned(
                StackValue other
            ) {
                if (other.IsContainer()) {
                    other = other.Unwrap();
                }
                if (other.IsInt32()) {
                    return !(
                        IntPtr.Size == 8
                        )
                        ? AsInt32()
                        .Parts.UInt32Value <= (
                        (IntValue)other
                        )
                        .Parts.UInt32Value
                        : AsInt64()
                        .Bits.UInt64Value <=
                        (
                        (IntValue)other
                        )
                        .AsInt64()
                        .Bits.UInt64Value;
                }

                if (other.IsNativeInt()) {
                    return !(
                        IntPtr.Size == 8
                        )
                        ? AsInt32()
                        .Parts.UInt32Value <= (
                        (NativePointerValue)other
                        )
                        .AsInt32()
                        .Parts.UInt32Value
                        : AsInt64()
                        .Bits.UInt64Value <=
                        (
                        (NativePointerValue)other
                        )
                        .AsInt64()
                        .Bits.UInt64Value;
                }
                throw new InvalidStackException();
            }

            /// <summary>
            /// Signed and strict; throws for any operand but an int32 or native int.
            /// </summary>
            public override bool IsLessThan(
                StackValue other
            ) {
                if (other.IsContainer()) {
                    other = other.Unwrap();
                }
                if (other.IsInt32()) {
                    return !(
                        IntPtr.Size == 8
                        )
                        ? AsInt32()
                        .Parts.Int32Value <
                        (
                        (IntValue)other
                        )
                        .Parts.Int32Value
                        : AsInt64()
                        .Bits.Int64Value <
                        (
                        (IntValue)other
                        )
                        .AsInt64()
                        .Bits.Int64Value;
                }

                if (other.IsNativeInt()) {
                    return !(
                        IntPtr.Size == 8
                        )
                        ? AsInt32()
                        .Parts.Int32Value <
                        (
                        (NativePointerValue)other
                        )
                        .AsInt32()
                        .Parts.Int32Value
                        : AsInt64()
                        .Bits.Int64Value <
                        (
                        (NativePointerValue)other
                        )
                        .AsInt64()
                        .Bits.Int64Value;
                }
                throw new InvalidStackException();
            }

            /// <summary>
            /// Unsigned and strict: -1 &lt; 0 is false.
            /// </summary>
            public override bool IsLessThanUnsigned(
                StackValue other
            ) {
                if (other.IsContainer()) {
                    other = other.Unwrap();
                }
                if (other.IsInt32()) {
                    return !(
                        IntPtr.Size == 8
                        )
                        ? AsInt32()
                        .Parts.UInt32Value <
                        (
                        (IntValue)other
                        )
                        .Parts.UInt32Value
                        : AsInt64()
                        .Bits.UInt64Value <
                        (
                        (IntValue)other
                        )
                        .AsInt64()
                        .Bits.UInt64Value;
                }

                if (other.IsNativeInt()) {
                    return !(
                        IntPtr.Size == 8
                        )
                        ? AsInt32()
                        .Parts.UInt32Value <
                        (
                        (NativePointerValue)other
                        )
                        .AsInt32()
                        .Parts.UInt32Value
                        : AsInt64()
                        .Bits.UInt64Value <
                        (
                        (NativePointerValue)other
                        )
                        .AsInt64()
                        .Bits.UInt64Value;
                }
                throw new InvalidStackException();
            }
        }
    }
}
