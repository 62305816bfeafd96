namespace IlRuntime
{
    using System;


    #if !NET_3_5

    #endif

    #pragma warning disable IDE0028
    #pragma warning disable IDE0058, IDE0060, IDE0090
    #pragma warning disable CS0108, CS0219, CS0414, CS0169
    internal partial class ILInterpreter
    {
        private partial class NativePointerValue : 
            StackOperand
        {
            public override StackValue ShiftRightUnsigned(
                StackValue A_0
            ) {
                if (A_0.IsContainer()) {
                    A_0 = A_0.Unwrap();
                }
                if (A_0.IsInt32()) {
                    return !(
                        IntPtr.Size == 8
                        )
                        ? new NativePointerValue(
                            (long)(AsInt32()
                            .Parts.UnsignedValue >> (
                            (IntValue)A_0)
                            .Parts.SignedValue)
                        )
                        : new NativePointerValue(
                            AsInt64()
                            .Bits.UnsignedValue >> (
                            (IntValue)A_0)
                            .Parts.SignedValue);
                }

                if (A_0.IsNativeInt()) {
                    return !(
                        IntPtr.Size == 8
                        )
                        ? new NativePointerValue(
                            (long)(AsInt32()
                            .Parts.UnsignedValue >> (
                            (NativePointerValue)A_0)
                            .AsInt32()
                            .Parts.SignedValue)
                        )
                        : new NativePointerValue(
                            AsInt64()
                            .Bits.UnsignedValue >> (
                            (NativePointerValue)A_0)
                            .AsInt64()
                            .Bits.LowWord);
                }
                throw new InvalidStackException();
            }

            public StackValue ShiftRightUnsignedFrom(
                IntValue A_0
            ) {
                return new NativePointerValue(
                    (long)(A_0.Parts.UnsignedValue >> 
                    AsInt32()
                    .Parts.SignedValue)
                );
            }

            public StackValue ShiftRightFrom(
                IntValue A_0
            ) {
                return new NativePointerValue(
                    (long)(A_0
                    .Parts.SignedValue >> 
                    AsInt64()
                    .Bits.LowWord)
                );
            }

            public StackValue ShiftLeftFrom(
                IntValue A_0
            ) {
                return new NativePointerValue(
                    (long)(A_0
                    .Parts.SignedValue << 
                    AsInt64()
                    .Bits.LowWord)
                );
            }

            public override string ToString() {
                return Inner.ToString();
            }

            internal override StackValue Unwrap() {
                return this;
            }

            internal override bool IsInteger() {
                return true;
            }

            internal override bool IsEqual(
                StackValue A_0
            ) {
                if (A_0.IsObject()) return false;
                if (A_0.IsContainer()) return (
                    (IValueHolder)
                    A_0)
                    .IsEqual(
                        this
                    );
                var unwrapped = A_0
                    .Unwrap();
                if (unwrapped.IsInteger()) {
                    if (unwrapped.IsInt32()) {
                        return !(
                            IntPtr.Size == 8)
                            ? AsInt32()
                            .Parts.SignedValue ==
                            (
                            (IntValue)A_0
                            )
                            .Parts.SignedValue
                            : AsInt64()
                            .Bits.SignedValue == (
                            (IntValue)A_0
                            )
                            .AsInt64()
                            .Bits.SignedValue;
                    };
                    if (unwrapped.IsNativeInt()) {
                        return AsInt64()
                            .Bits.SignedValue == (
                            (NativePointerValue)A_0
                            )
                            .AsInt64()
                            .Bits.SignedValue;
                    };
                }
                return false;
            }

            internal override bool IsNotEqual(
                StackValue A_0
            ) {
                if (A_0.IsObject()) return false;
                if (A_0.IsContainer()) return (
                    (IValueHolder)
                    A_0)
                    .IsNotEqual(
                        this
                    );
                var unwrapped = A_0
                    .Unwrap();
                if (unwrapped.IsInteger()) {
                    if (unwrapped.IsInt32()) {
                        return !(
                            IntPtr.Size == 8)
                            ? AsInt32()
                            .Parts.UnsignedValue != (
                            (IntValue)A_0
                            )
                            .Parts.UnsignedValue
                            : AsInt64()
                            .Bits.UnsignedValue != (
                            (IntValue)A_0
                            )
                            .AsInt64()
                            .Bits.UnsignedValue;
                    };
                    if (unwrapped.IsNativeInt()) {
                        return AsInt64()
                            .Bits.UnsignedValue != (
                            (NativePointerValue)A_0
                            )
                            .AsInt64()
                            .Bits.UnsignedValue;
                    };
                }
                return false;
            }

            public override bool IsGreaterOrEqual(
                StackValue A_0
            ) {
                if (A_0.IsContainer()) {
                    A_0 = A_0.Unwrap();
                }
                if (A_0.IsInt32()) {
                    return !(
                        IntPtr.Size == 8
                        )
                        ? AsInt32()
                        .Parts.SignedValue >= (
                        (IntValue)A_0
                        )
                        .Parts.SignedValue
                        : AsInt64()
                        .Bits.SignedValue >=
                        (
                        (IntValue)A_0
                        )
                        .AsInt64()
                        .Bits.SignedValue;
                }

                if (A_0.IsNativeInt()) {
                    return !(
                        IntPtr.Size == 8
                        )
                        ? AsInt32()
                        .Parts.SignedValue >= (
                        (NativePointerValue)A_0
                        )
                        .AsInt32()
                        .Parts.SignedValue
                        : AsInt64()
                        .Bits.SignedValue >=
                        (
                        (NativePointerValue)A_0
                        )
                        .AsInt64()
                        .Bits.SignedValue;
                }
                throw new InvalidStackException();
            }

            public override bool IsGreaterOrEqualUnsigned(
                StackValue A_0
            ) {
                if (A_0.IsContainer()) {
                    A_0 = A_0.Unwrap();
                }
                if (A_0.IsInt32()) {
                    return !(
                        IntPtr.Size == 8
                        )
                        ? AsInt32()
                        .Parts.UnsignedValue >= (
                        (IntValue)A_0
                        )
                        .Parts.UnsignedValue
                        : AsInt64()
                        .Bits.UnsignedValue >=
                        (
                        (IntValue)A_0
                        )
                        .AsInt64()
                        .Bits.UnsignedValue;
                }

                if (A_0.IsNativeInt()) {
                    return !(
                        IntPtr.Size == 8
                        )
                        ? AsInt32()
                        .Parts.UnsignedValue >= (
                        (NativePointerValue)A_0
                        )
                        .AsInt32()
                        .Parts.UnsignedValue
                        : AsInt64()
                        .Bits.UnsignedValue >=
                        (
                        (NativePointerValue)A_0
                        )
                        .AsInt64()
                        .Bits.UnsignedValue;
                }
                throw new InvalidStackException();
            }

            public override bool IsGreaterThan(
                StackValue A_0
            ) {
                if (A_0.IsContainer()) {
                    A_0 = A_0.Unwrap();
                }
                if (A_0.IsInt32()) {
                    return !(
                        IntPtr.Size == 8
                        )
                        ? AsInt32()
                        .Parts.SignedValue >
                        (
                        (IntValue)A_0
                        )
                        .Parts.SignedValue
                        : AsInt64()
                        .Bits.SignedValue >
                        (
                        (IntValue)A_0
                        )
                        .AsInt64()
                        .Bits.SignedValue;
                }

                if (A_0.IsNativeInt()) {
                    return !(
                        IntPtr.Size == 8
                        )
                        ? AsInt32()
                        .Parts.SignedValue >
                        (
                        (NativePointerValue)A_0
                        )
                        .AsInt32()
                        .Parts.SignedValue
                        : AsInt64()
                        .Bits.SignedValue >
                        (
                        (NativePointerValue)A_0
                        )
                        .AsInt64()
                        .Bits.SignedValue;
                }
                throw new InvalidStackException();
            }

            public override bool IsGreaterThanUnsigned(
                StackValue A_0
            ) {
                if (A_0.IsContainer()) {
                    A_0 = A_0.Unwrap();
                }
                if (A_0.IsInt32()) {
                    return !(
                        IntPtr.Size == 8
                        )
                        ? AsInt32()
                        .Parts.UnsignedValue >
                        (
                        (IntValue)A_0
                        )
                        .Parts.UnsignedValue
                        : AsInt64()
                        .Bits.UnsignedValue >
                        (
                        (IntValue)A_0
                        )
                        .AsInt64()
                        .Bits.UnsignedValue;
                }

                if (A_0.IsNativeInt()) {
                    return !(
                        IntPtr.Size == 8
                        )
                        ? AsInt32()
                        .Parts.UnsignedValue >
                        (
                        (NativePointerValue)A_0
                        )
                        .AsInt32()
                        .Parts.UnsignedValue
                        : AsInt64()
                        .Bits.UnsignedValue >
                        (
                        (NativePointerValue)A_0
                        )
                        .AsInt64()
                        .Bits.UnsignedValue;
                }
                throw new InvalidStackException();
            }

            public override bool IsLessOrEqual(
                StackValue A_0
            ) {
                if (A_0.IsContainer()) {
                    A_0 = A_0.Unwrap();
                }
                if (A_0.IsInt32()) {
                    return !(
                        IntPtr.Size == 8
                        )
                        ? AsInt32()
                        .Parts.SignedValue <=
                        (
                        (IntValue)A_0
                        )
                        .Parts.SignedValue
                        : AsInt64()
                        .Bits.SignedValue <=
                        (
                        (IntValue)A_0
                        )
                        .AsInt64()
                        .Bits.SignedValue;
                }

                if (A_0.IsNativeInt()) {
                    return !(
                        IntPtr.Size == 8
                        )
                        ? AsInt32()
                        .Parts.SignedValue <=
                        (
                        (NativePointerValue)A_0
                        )
                        .AsInt32()
                        .Parts.SignedValue
                        : AsInt64()
                        .Bits.SignedValue <=
                        (
                        (NativePointerValue)A_0
                        )
                        .AsInt64()
                        .Bits.SignedValue;
                }
                throw new InvalidStackException();
            }

            public override bool IsLessOrEqualUnsigned(
                StackValue A_0
            ) {
                if (A_0.IsContainer()) {
                    A_0 = A_0.Unwrap();
                }
                if (A_0.IsInt32()) {
                    return !(
                        IntPtr.Size == 8
                        )
                        ? AsInt32()
                        .Parts.UnsignedValue <= (
                        (IntValue)A_0
                        )
                        .Parts.UnsignedValue
                        : AsInt64()
                        .Bits.UnsignedValue <=
                        (
                        (IntValue)A_0
                        )
                        .AsInt64()
                        .Bits.UnsignedValue;
                }

                if (A_0.IsNativeInt()) {
                    return !(
                        IntPtr.Size == 8
                        )
                        ? AsInt32()
                        .Parts.UnsignedValue <= (
                        (NativePointerValue)A_0
                        )
                        .AsInt32()
                        .Parts.UnsignedValue
                        : AsInt64()
                        .Bits.UnsignedValue <=
                        (
                        (NativePointerValue)A_0
                        )
                        .AsInt64()
                        .Bits.UnsignedValue;
                }
                throw new InvalidStackException();
            }

            public override bool IsLessThan(
                StackValue A_0
            ) {
                if (A_0.IsContainer()) {
                    A_0 = A_0.Unwrap();
                }
                if (A_0.IsInt32()) {
                    return !(
                        IntPtr.Size == 8
                        )
                        ? AsInt32()
                        .Parts.SignedValue <
                        (
                        (IntValue)A_0
                        )
                        .Parts.SignedValue
                        : AsInt64()
                        .Bits.SignedValue <
                        (
                        (IntValue)A_0
                        )
                        .AsInt64()
                        .Bits.SignedValue;
                }

                if (A_0.IsNativeInt()) {
                    return !(
                        IntPtr.Size == 8
                        )
                        ? AsInt32()
                        .Parts.SignedValue <
                        (
                        (NativePointerValue)A_0
                        )
                        .AsInt32()
                        .Parts.SignedValue
                        : AsInt64()
                        .Bits.SignedValue <
                        (
                        (NativePointerValue)A_0
                        )
                        .AsInt64()
                        .Bits.SignedValue;
                }
                throw new InvalidStackException();
            }

            public override bool IsLessThanUnsigned(
                StackValue A_0
            ) {
                if (A_0.IsContainer()) {
                    A_0 = A_0.Unwrap();
                }
                if (A_0.IsInt32()) {
                    return !(
                        IntPtr.Size == 8
                        )
                        ? AsInt32()
                        .Parts.UnsignedValue <
                        (
                        (IntValue)A_0
                        )
                        .Parts.UnsignedValue
                        : AsInt64()
                        .Bits.UnsignedValue <
                        (
                        (IntValue)A_0
                        )
                        .AsInt64()
                        .Bits.UnsignedValue;
                }

                if (A_0.IsNativeInt()) {
                    return !(
                        IntPtr.Size == 8
                        )
                        ? AsInt32()
                        .Parts.UnsignedValue <
                        (
                        (NativePointerValue)A_0
                        )
                        .AsInt32()
                        .Parts.UnsignedValue
                        : AsInt64()
                        .Bits.UnsignedValue <
                        (
                        (NativePointerValue)A_0
                        )
                        .AsInt64()
                        .Bits.UnsignedValue;
                }
                throw new InvalidStackException();
            }
        }
    }
}
