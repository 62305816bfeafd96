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
                            .Parts.UInt32Value >> (
                            (IntValue)A_0)
                            .Parts.Int32Value)
                        )
                        : new NativePointerValue(
                            AsInt64()
                            .Bits.UInt64Value >> (
                            (IntValue)A_0)
                            .Parts.Int32Value);
                }

                if (A_0.IsNativeInt()) {
                    return !(
                        IntPtr.Size == 8
                        )
                        ? new NativePointerValue(
                            (long)(AsInt32()
                            .Parts.UInt32Value >> (
                            (NativePointerValue)A_0)
                            .AsInt32()
                            .Parts.Int32Value)
                        )
                        : new NativePointerValue(
                            AsInt64()
                            .Bits.UInt64Value >> (
                            (NativePointerValue)A_0)
                            .AsInt64()
                            .Bits.Int32Value);
                }
                throw new InvalidStackException();
            }

            public StackValue ShiftRightUnsignedFrom(
                IntValue A_0
            ) {
                return new NativePointerValue(
                    (long)(A_0.Parts.UInt32Value >> 
                    AsInt32()
                    .Parts.Int32Value)
                );
            }

            public StackValue ShiftRightFrom(
                IntValue A_0
            ) {
                return new NativePointerValue(
                    (long)(A_0
                    .Parts.Int32Value >> 
                    AsInt64()
                    .Bits.Int32Value)
                );
            }

            public StackValue ShiftLeftFrom(
                IntValue A_0
            ) {
                return new NativePointerValue(
                    (long)(A_0
                    .Parts.Int32Value << 
                    AsInt64()
                    .Bits.Int32Value)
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
                            .Parts.Int32Value ==
                            (
                            (IntValue)A_0
                            )
                            .Parts.Int32Value
                            : AsInt64()
                            .Bits.Int64Value == (
                            (IntValue)A_0
                            )
                            .AsInt64()
                            .Bits.Int64Value;
                    };
                    if (unwrapped.IsNativeInt()) {
                        return AsInt64()
                            .Bits.Int64Value == (
                            (NativePointerValue)A_0
                            )
                            .AsInt64()
                            .Bits.Int64Value;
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
                            .Parts.UInt32Value != (
                            (IntValue)A_0
                            )
                            .Parts.UInt32Value
                            : AsInt64()
                            .Bits.UInt64Value != (
                            (IntValue)A_0
                            )
                            .AsInt64()
                            .Bits.UInt64Value;
                    };
                    if (unwrapped.IsNativeInt()) {
                        return AsInt64()
                            .Bits.UInt64Value != (
                            (NativePointerValue)A_0
                            )
                            .AsInt64()
                            .Bits.UInt64Value;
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
                        .Parts.Int32Value >= (
                        (IntValue)A_0
                        )
                        .Parts.Int32Value
                        : AsInt64()
                        .Bits.Int64Value >=
                        (
                        (IntValue)A_0
                        )
                        .AsInt64()
                        .Bits.Int64Value;
                }

                if (A_0.IsNativeInt()) {
                    return !(
                        IntPtr.Size == 8
                        )
                        ? AsInt32()
                        .Parts.Int32Value >= (
                        (NativePointerValue)A_0
                        )
                        .AsInt32()
                        .Parts.Int32Value
                        : AsInt64()
                        .Bits.Int64Value >=
                        (
                        (NativePointerValue)A_0
                        )
                        .AsInt64()
                        .Bits.Int64Value;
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
                        .Parts.UInt32Value >= (
                        (IntValue)A_0
                        )
                        .Parts.UInt32Value
                        : AsInt64()
                        .Bits.UInt64Value >=
                        (
                        (IntValue)A_0
                        )
                        .AsInt64()
                        .Bits.UInt64Value;
                }

                if (A_0.IsNativeInt()) {
                    return !(
                        IntPtr.Size == 8
                        )
                        ? AsInt32()
                        .Parts.UInt32Value >= (
                        (NativePointerValue)A_0
                        )
                        .AsInt32()
                        .Parts.UInt32Value
                        : AsInt64()
                        .Bits.UInt64Value >=
                        (
                        (NativePointerValue)A_0
                        )
                        .AsInt64()
                        .Bits.UInt64Value;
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
                        .Parts.Int32Value >
                        (
                        (IntValue)A_0
                        )
                        .Parts.Int32Value
                        : AsInt64()
                        .Bits.Int64Value >
                        (
                        (IntValue)A_0
                        )
                        .AsInt64()
                        .Bits.Int64Value;
                }

                if (A_0.IsNativeInt()) {
                    return !(
                        IntPtr.Size == 8
                        )
                        ? AsInt32()
                        .Parts.Int32Value >
                        (
                        (NativePointerValue)A_0
                        )
                        .AsInt32()
                        .Parts.Int32Value
                        : AsInt64()
                        .Bits.Int64Value >
                        (
                        (NativePointerValue)A_0
                        )
                        .AsInt64()
                        .Bits.Int64Value;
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
                        .Parts.UInt32Value >
                        (
                        (IntValue)A_0
                        )
                        .Parts.UInt32Value
                        : AsInt64()
                        .Bits.UInt64Value >
                        (
                        (IntValue)A_0
                        )
                        .AsInt64()
                        .Bits.UInt64Value;
                }

                if (A_0.IsNativeInt()) {
                    return !(
                        IntPtr.Size == 8
                        )
                        ? AsInt32()
                        .Parts.UInt32Value >
                        (
                        (NativePointerValue)A_0
                        )
                        .AsInt32()
                        .Parts.UInt32Value
                        : AsInt64()
                        .Bits.UInt64Value >
                        (
                        (NativePointerValue)A_0
                        )
                        .AsInt64()
                        .Bits.UInt64Value;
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
                        .Parts.Int32Value <=
                        (
                        (IntValue)A_0
                        )
                        .Parts.Int32Value
                        : AsInt64()
                        .Bits.Int64Value <=
                        (
                        (IntValue)A_0
                        )
                        .AsInt64()
                        .Bits.Int64Value;
                }

                if (A_0.IsNativeInt()) {
                    return !(
                        IntPtr.Size == 8
                        )
                        ? AsInt32()
                        .Parts.Int32Value <=
                        (
                        (NativePointerValue)A_0
                        )
                        .AsInt32()
                        .Parts.Int32Value
                        : AsInt64()
                        .Bits.Int64Value <=
                        (
                        (NativePointerValue)A_0
                        )
                        .AsInt64()
                        .Bits.Int64Value;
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
                        .Parts.UInt32Value <= (
                        (IntValue)A_0
                        )
                        .Parts.UInt32Value
                        : AsInt64()
                        .Bits.UInt64Value <=
                        (
                        (IntValue)A_0
                        )
                        .AsInt64()
                        .Bits.UInt64Value;
                }

                if (A_0.IsNativeInt()) {
                    return !(
                        IntPtr.Size == 8
                        )
                        ? AsInt32()
                        .Parts.UInt32Value <= (
                        (NativePointerValue)A_0
                        )
                        .AsInt32()
                        .Parts.UInt32Value
                        : AsInt64()
                        .Bits.UInt64Value <=
                        (
                        (NativePointerValue)A_0
                        )
                        .AsInt64()
                        .Bits.UInt64Value;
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
                        .Parts.Int32Value <
                        (
                        (IntValue)A_0
                        )
                        .Parts.Int32Value
                        : AsInt64()
                        .Bits.Int64Value <
                        (
                        (IntValue)A_0
                        )
                        .AsInt64()
                        .Bits.Int64Value;
                }

                if (A_0.IsNativeInt()) {
                    return !(
                        IntPtr.Size == 8
                        )
                        ? AsInt32()
                        .Parts.Int32Value <
                        (
                        (NativePointerValue)A_0
                        )
                        .AsInt32()
                        .Parts.Int32Value
                        : AsInt64()
                        .Bits.Int64Value <
                        (
                        (NativePointerValue)A_0
                        )
                        .AsInt64()
                        .Bits.Int64Value;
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
                        .Parts.UInt32Value <
                        (
                        (IntValue)A_0
                        )
                        .Parts.UInt32Value
                        : AsInt64()
                        .Bits.UInt64Value <
                        (
                        (IntValue)A_0
                        )
                        .AsInt64()
                        .Bits.UInt64Value;
                }

                if (A_0.IsNativeInt()) {
                    return !(
                        IntPtr.Size == 8
                        )
                        ? AsInt32()
                        .Parts.UInt32Value <
                        (
                        (NativePointerValue)A_0
                        )
                        .AsInt32()
                        .Parts.UInt32Value
                        : AsInt64()
                        .Bits.UInt64Value <
                        (
                        (NativePointerValue)A_0
                        )
                        .AsInt64()
                        .Bits.UInt64Value;
                }
                throw new InvalidStackException();
            }
        }
    }
}
