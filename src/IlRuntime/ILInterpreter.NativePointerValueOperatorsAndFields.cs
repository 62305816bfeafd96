/*
 * Completes NativePointerValue's arithmetic and conversions by handing each one to Inner, its
 * payload at the process's native width, and adds the value-holder members of FieldReference and
 * StringValue. For a binary operator, Widen first brings the other operand to Inner's width,
 * Inner's own operator computes the result, and Wrap turns that LongValue or IntValue back into a
 * native int. FieldReference reads and writes a reflected field on its target each time it is
 * used. StringValue stands for its own text. Both answer the equality and truth tests.
 */
using System;

namespace IlRuntime
{
    internal partial class ILInterpreter
    {
        private partial class NativePointerValue : StackOperand
        {
            /// <summary>
            /// Every conversion from here to ToUIntPtrChecked is Inner's own, so range checks and
            /// overflow follow Inner's width and signedness.
            /// </summary>
            public override IntValue AsInt16Checked()
            {
                return Inner.AsInt16Checked();
            }

            public override IntValue ToInt16Checked()
            {
                return Inner.ToInt16Checked();
            }

            public override IntValue AsInt32Checked()
            {
                return Inner.AsInt32Checked();
            }

            public override IntValue ToInt32Checked()
            {
                return Inner.ToInt32Checked();
            }

            public override LongValue AsInt64Checked()
            {
                return Inner.AsInt64Checked();
            }

            public override LongValue ToInt64Checked()
            {
                return Inner.ToInt64Checked();
            }

            public override IntValue AsByteChecked()
            {
                return Inner.AsByteChecked();
            }

            public override IntValue ToByteChecked()
            {
                return Inner.ToByteChecked();
            }

            public override IntValue AsUInt16Checked()
            {
                return Inner.AsUInt16Checked();
            }

            public override IntValue ToUInt16Checked()
            {
                return Inner.ToUInt16Checked();
            }

            public override IntValue AsUInt32Checked()
            {
                return Inner.AsUInt32Checked();
            }

            public override IntValue ToUInt32Checked()
            {
                return Inner.ToUInt32Checked();
            }

            public override LongValue AsUInt64Checked()
            {
                return Inner.AsUInt64Checked();
            }

            public override LongValue ToUInt64Checked()
            {
                return Inner.ToUInt64Checked();
            }

            public override FloatValue AsSingle()
            {
                return Inner.AsSingle();
            }

            public override FloatValue AsDouble()
            {
                return Inner.AsDouble();
            }

            public override FloatValue ToDouble()
            {
                return Inner.ToDouble();
            }

            public override NativePointerValue AsIntPtr()
            {
                return Inner.AsIntPtr();
            }

            public override NativePointerValue AsUIntPtr()
            {
                return Inner.AsUIntPtr();
            }

            public override NativePointerValue AsIntPtrChecked()
            {
                return Inner.AsIntPtrChecked();
            }

            public override NativePointerValue AsUIntPtrChecked()
            {
                return Inner.AsUIntPtrChecked();
            }

            public override NativePointerValue ToIntPtrChecked()
            {
                return Inner.ToIntPtrChecked();
            }

            public override NativePointerValue ToUIntPtrChecked()
            {
                return Inner.ToUIntPtrChecked();
            }

            /// <summary>
            /// The other operand at Inner's width, so Inner's own operator does the work: an int32
            /// is sign-extended in a 64-bit process. A container is unwrapped first, and anything
            /// but an int32 or a native int is not a valid operand.
            /// </summary>
            private StackOperand Widen(StackValue other)
            {
                // A container such as a FieldReference is read through first, so a field holding
                // an int32 is an acceptable operand.
                if (other.IsContainer())
                {
                    other = other.Unwrap();
                }
                if (!other.IsInt32() && !other.IsNativeInt())
                {
                    throw new InvalidStackException();
                }
                if (IntPtr.Size == 8)
                {
                    // In a 64-bit process an int32 of -3 becomes Int64 -3, not 4294967293, so
                    // native 10 plus it gives 7.
                    return ((StackOperand)other).AsInt64();
                }
                return ((StackOperand)other).AsInt32();
            }

            /// <summary>
            /// A result at Inner's width, as a native int.
            /// </summary>
            private static NativePointerValue Wrap(StackValue result)
            {
                if (IntPtr.Size == 8)
                {
                    // The casts rely on Inner's operator having returned a LongValue in a 64-bit
                    // process and an IntValue otherwise; the 32-bit result is sign-extended to
                    // long.
                    return new NativePointerValue(((LongValue)result).Bits.Int64Value);
                }
                return new NativePointerValue((long)((IntValue)result).Parts.Int32Value);
            }

            public override StackValue Negate()
            {
                // Unary operators have no second operand, so nothing is widened.
                return Wrap(Inner.Negate());
            }

            public override StackValue Add(StackValue other)
            {
                // E.g. native 10 plus int32 5 runs Inner.Add on Int64 5, giving 15, which is
                // rewrapped as native 15.
                return Wrap(Inner.Add(Widen(other)));
            }

            public override StackValue AddChecked(StackValue other)
            {
                return Wrap(Inner.AddChecked(Widen(other)));
            }

            public override StackValue AddCheckedUnsigned(StackValue other)
            {
                return Wrap(Inner.AddCheckedUnsigned(Widen(other)));
            }

            public override StackValue Subtract(StackValue other)
            {
                return Wrap(Inner.Subtract(Widen(other)));
            }

            public override StackValue SubtractChecked(StackValue other)
            {
                return Wrap(Inner.SubtractChecked(Widen(other)));
            }

            public override StackValue SubtractCheckedUnsigned(StackValue other)
            {
                return Wrap(Inner.SubtractCheckedUnsigned(Widen(other)));
            }

            public override StackValue Multiply(StackValue other)
            {
                return Wrap(Inner.Multiply(Widen(other)));
            }

            public override StackValue MultiplyChecked(StackValue other)
            {
                return Wrap(Inner.MultiplyChecked(Widen(other)));
            }

            public override StackValue MultiplyCheckedUnsigned(StackValue other)
            {
                return Wrap(Inner.MultiplyCheckedUnsigned(Widen(other)));
            }

            public override StackValue Divide(StackValue other)
            {
                return Wrap(Inner.Divide(Widen(other)));
            }

            public override StackValue DivideUnsigned(StackValue other)
            {
                return Wrap(Inner.DivideUnsigned(Widen(other)));
            }

            public override StackValue Remainder(StackValue other)
            {
                return Wrap(Inner.Remainder(Widen(other)));
            }

            public override StackValue RemainderUnsigned(StackValue other)
            {
                return Wrap(Inner.RemainderUnsigned(Widen(other)));
            }

            public override StackValue And(StackValue other)
            {
                return Wrap(Inner.And(Widen(other)));
            }

            public override StackValue Or(StackValue other)
            {
                return Wrap(Inner.Or(Widen(other)));
            }

            public override StackValue Not()
            {
                return Wrap(Inner.Not());
            }

            public override StackValue Xor(StackValue other)
            {
                return Wrap(Inner.Xor(Widen(other)));
            }

            public override StackValue ShiftLeft(StackValue other)
            {
                // The shift count also goes through Widen, so it must itself be an int32 or a
                // native int.
                return Wrap(Inner.ShiftLeft(Widen(other)));
            }

            public override StackValue ShiftRight(StackValue other)
            {
                return Wrap(Inner.ShiftRight(Widen(other)));
            }

            /// <summary>
            /// The int32 on the left of these seven is the first operand and this value the
            /// second: IntValue's operators hand the mixed case over with the roles swapped.
            /// </summary>
            public StackValue SubtractFrom(IntValue other)
            {
                // Order matters for these non-commutative operators: int32 10 minus native 3 is
                // Widen(10).Subtract(3), giving 7, whereas this value's own Subtract would give
                // -7.
                return Wrap(Widen(other).Subtract(Inner));
            }

            public StackValue SubtractCheckedFrom(IntValue other)
            {
                return Wrap(Widen(other).SubtractChecked(Inner));
            }

            public StackValue SubtractCheckedUnsignedFrom(IntValue other)
            {
                return Wrap(Widen(other).SubtractCheckedUnsigned(Inner));
            }

            public StackValue DivideFrom(IntValue other)
            {
                return Wrap(Widen(other).Divide(Inner));
            }

            public StackValue DivideUnsignedFrom(IntValue other)
            {
                return Wrap(Widen(other).DivideUnsigned(Inner));
            }

            public StackValue RemainderFrom(IntValue other)
            {
                return Wrap(Widen(other).Remainder(Inner));
            }

            public StackValue RemainderUnsignedFrom(IntValue other)
            {
                return Wrap(Widen(other).RemainderUnsigned(Inner));
            }
        }

        internal partial class FieldReference : IValueHolder
        {
            /// <summary>
            /// The object whose field this is: a target stored as a stack value is read with
            /// GetValue(null), as StoreValue does; null for a static field.
            /// </summary>
            private object Instance()
            {
                // The is-test already fails on null, so a static field's null target comes back as
                // null; a raw object target is returned unchanged.
                if (target != null && target is StackValue)
                {
                    return ((StackValue)target).GetValue(null);
                }
                return target;
            }

            /// <summary>
            /// Another field reference rebinds this holder to that field and target; any other
            /// value is written into the field.
            /// </summary>
            internal override void Attach(StackValue other)
            {
                if (other is FieldReference)
                {
                    // Rebinding copies the field and target, not the field's value, so this holder
                    // now reads and writes the other field.
                    field = ((FieldReference)other).field;
                    target = ((FieldReference)other).target;
                }
                else
                {
                    StoreValue(other);
                }
            }

            internal override void Assign(StackValue other)
            {
                // Assign always writes the value, even when other is itself a field reference.
                StoreValue(other);
            }

            internal override object GetValue(Type type)
            {
                // Goes through Unwrap, so the field's current value is boxed for the requested
                // type by the wrapper FromObject built.
                return Unwrap().GetValue(type);
            }

            /// <summary>
            /// The field is read again on every unwrap, so later writes are seen, and it is
            /// wrapped using the field's declared type.
            /// </summary>
            internal override StackValue Unwrap()
            {
                // For a static field Instance returns null, which FieldInfo.GetValue accepts for
                // static fields.
                return FromObject(field.FieldType, field.GetValue(Instance()));
            }

            internal override bool IsInteger()
            {
                return Unwrap().IsInteger();
            }

            /// <summary>
            /// Equal only when both the field and the object it belongs to match.
            /// </summary>
            internal override bool IsEqual(StackValue other)
            {
                if (other is FieldReference)
                {
                    FieldReference reference = (FieldReference)other;
                    // The targets are read through Instance and then compared with object ==, that
                    // is, by reference.
                    return reference.field == field && reference.Instance() == Instance();
                }
                // An entry that is not a field reference is unequal, even one holding the same
                // value.
                return false;
            }

            internal override bool IsNotEqual(StackValue other)
            {
                return !IsEqual(other);
            }

            internal override bool IsTrue()
            {
                // Truth follows the value the field holds at the moment of the test.
                return Unwrap().IsTrue();
            }
        }

        private partial class StringValue : StackValue
        {
            internal override object GetValue(Type type)
            {
                // The requested type is ignored, and the text is returned whatever is asked for.
                return Text;
            }

            internal override StackValue Unwrap()
            {
                // A string entry is its own value, so unwrapping stops here.
                return this;
            }

            /// <summary>
            /// As for ObjectReference, a container does the check itself and otherwise the
            /// objects are compared by reference.
            /// </summary>
            internal override bool IsEqual(StackValue other)
            {
                if (other.IsContainer())
                {
                    // Handing the check to the container lets it unwrap itself before comparing.
                    return ((IValueHolder)other).IsEqual(this);
                }
                return GetValue(null) == other.GetValue(null);
            }

            internal override bool IsNotEqual(StackValue other)
            {
                if (other.IsContainer())
                {
                    return ((IValueHolder)other).IsNotEqual(this);
                }
                return GetValue(null) != other.GetValue(null);
            }

            internal override bool IsTrue()
            {
                // Only null text counts as false.
                return Text != null;
            }
        }
    }
}
