/*
 * Defines the entries of the interpreter's evaluation stack. StackValue is the common base: it
 * carries a HandleKind tag that the kind tests read directly. Through its abstract members each
 * entry stores another entry into itself, turns itself into a CLR object of a requested type,
 * resolves to the entry it finally stands for, and compares or tests truth. StackOperand narrows
 * the base to numbers and adds conversion, arithmetic, bitwise, shift and ordered comparison
 * members. ByRefValue stands for a by-ref parameter: it forwards reads to the entry it holds, and
 * writes replace that entry.
 */
using System;

namespace IlRuntime
{
    internal partial class ILInterpreter
    {
        /// <summary>
        /// An entry of the evaluation stack: a number, an object, a string, or a holder that
        /// stands for a storage location.
        /// </summary>
        internal abstract partial class StackValue
        {
            /// <summary>
            /// Tag read by the kind tests below. It describes this entry itself, so a holder such
            /// as ByRefValue reports its own kind, not the kind of what it holds.
            /// </summary>
            public HandleKind Kind;

            /// <summary>
            /// Leaves Kind at its default, so a subclass using this constructor must set Kind
            /// itself.
            /// </summary>
            protected StackValue()
            {
            }

            protected StackValue(HandleKind kind)
            {
                Kind = kind;
            }

            internal abstract void Attach(StackValue other);

            internal abstract void Assign(StackValue other);

            /// <summary>
            /// The type may be null; ByRefValue then falls back to its own parameter type.
            /// </summary>
            internal abstract object GetValue(Type type);

            /// <summary>
            /// ByRefValue forwards this to the entry it holds, so its checks that must see the real
            /// value, IsInteger and IsTrue, go through Unwrap.
            /// </summary>
            internal abstract StackValue Unwrap();

            /// <summary>
            /// Equality is declared on the base, not on StackOperand, so entries that are not
            /// numbers can also be compared; ordered comparisons exist only for numbers.
            /// </summary>
            internal abstract bool IsEqual(StackValue other);

            internal abstract bool IsNotEqual(StackValue other);

            internal abstract bool IsTrue();

            /// <summary>
            /// These three virtual tests answer false unless a subclass overrides them. Unlike the
            /// Kind-based tests below, an override can look through a holder, as
            /// ByRefValue.IsInteger does.
            /// </summary>
            internal virtual bool IsContainer()
            {
                return false;
            }

            internal virtual bool IsAddress()
            {
                return false;
            }

            internal virtual bool IsInteger()
            {
                return false;
            }

            /// <summary>
            /// An IntValue.
            /// </summary>
            internal bool IsInt32()
            {
                return Kind == HandleKind.Integer;
            }

            /// <summary>
            /// A LongValue.
            /// </summary>
            internal bool IsInt64()
            {
                return Kind == HandleKind.Long;
            }

            /// <summary>
            /// A FloatValue.
            /// </summary>
            internal bool IsFloat()
            {
                return Kind == HandleKind.Float;
            }

            /// <summary>
            /// A NativePointerValue of either native kind.
            /// </summary>
            internal bool IsNativeInt()
            {
                return Kind == HandleKind.NativeInt || Kind == HandleKind.NativeUInt;
            }

            /// <summary>
            /// An int32 or a native int, the kinds a long may be shifted by.
            /// </summary>
            internal bool IsInt32OrNativeInt()
            {
                return IsInt32() || IsNativeInt();
            }

            /// <summary>
            /// An ObjectReference, whatever it holds; a StringValue is not one.
            /// </summary>
            internal bool IsObject()
            {
                return Kind == HandleKind.Object;
            }

            /// <summary>
            /// A by-ref type is read as its element type; FromObject wraps by-ref results itself.
            /// </summary>
            internal static PrimitiveKind ClassifyType(Type type)
            {
                // A null type yields None rather than throwing.
                if (type == null)
                {
                    return PrimitiveKind.None;
                }
                // Example: a ref int parameter type becomes int here and classifies as Int32.
                if (type.IsByRef)
                {
                    type = type.GetElementType();
                }
                // Checked before GetTypeCode, which reports an enum as its underlying integer
                // code; without this test an enum over int would classify as Int32.
                if (type.IsEnum)
                {
                    return PrimitiveKind.Enum;
                }
                // IntPtr and UIntPtr have no TypeCode of their own and would otherwise fall
                // through to the ValueType result at the end.
                if (type == typeof(IntPtr))
                {
                    return PrimitiveKind.IntPtr;
                }
                if (type == typeof(UIntPtr))
                {
                    return PrimitiveKind.UIntPtr;
                }
                // Each remaining primitive and string maps one to one by its TypeCode.
                switch (Type.GetTypeCode(type))
                {
                    case TypeCode.Boolean:
                        return PrimitiveKind.Boolean;
                    case TypeCode.Char:
                        return PrimitiveKind.Char;
                    case TypeCode.SByte:
                        return PrimitiveKind.SByte;
                    case TypeCode.Byte:
                        return PrimitiveKind.Byte;
                    case TypeCode.Int16:
                        return PrimitiveKind.Int16;
                    case TypeCode.UInt16:
                        return PrimitiveKind.UInt16;
                    case TypeCode.Int32:
                        return PrimitiveKind.Int32;
                    case TypeCode.UInt32:
                        return PrimitiveKind.UInt32;
                    case TypeCode.Int64:
                        return PrimitiveKind.Int64;
                    case TypeCode.UInt64:
                        return PrimitiveKind.UInt64;
                    case TypeCode.Single:
                        return PrimitiveKind.Single;
                    case TypeCode.Double:
                        return PrimitiveKind.Double;
                    case TypeCode.String:
                        return PrimitiveKind.String;
                }
                // Everything else becomes ValueType when it is a struct, for example decimal or
                // DateTime. Classes, interfaces and arrays become Object.
                return type.IsValueType ? PrimitiveKind.ValueType : PrimitiveKind.Object;
            }
        }

        /// <summary>
        /// A number on the stack: the conversions, operators and ordered comparisons that
        /// IntValue, LongValue, FloatValue and NativePointerValue share, each named after its IL
        /// instruction. An Unsigned form is the instruction's .un one: unsigned for integers,
        /// unordered for floats.
        /// </summary>
        private abstract class StackOperand : StackValue
        {
            public abstract bool IsZero();

            public abstract bool IsNonZero();

            /// <summary>
            /// Converts by a StackType rather than by a named instruction; the result is a plain
            /// StackValue, so the signature does not fix the entry class.
            /// </summary>
            public abstract StackValue ConvertTo(StackType type);

            public abstract StackOperand Duplicate();

            /// <summary>
            /// Conversions to types narrower than 32 bits still return an IntValue, since the
            /// evaluation stack holds no integer smaller than int32. 64-bit targets return
            /// LongValue, floating ones FloatValue and native ones NativePointerValue.
            /// </summary>
            public abstract IntValue AsBoolean();

            public abstract IntValue AsSByte();

            public abstract IntValue AsByte();

            public abstract IntValue AsInt16();

            public abstract IntValue AsUInt16();

            public abstract IntValue AsInt32();

            public abstract IntValue AsUInt32();

            public abstract LongValue AsInt64();

            public abstract LongValue AsUInt64();

            public abstract IntValue ToSByte();

            public abstract IntValue ToInt16();

            public abstract IntValue ToInt32();

            public abstract LongValue ToInt64();

            public abstract IntValue ToByte();

            public abstract IntValue ToUInt16();

            public abstract IntValue ToUInt32();

            public abstract LongValue ToUInt64();

            /// <summary>
            /// The Checked forms mirror the plain ones with the same return classes. NumberTests
            /// expects them to throw OverflowException on out-of-range input, e.g. 300 or -1 to
            /// byte.
            /// </summary>
            public abstract IntValue AsSByteChecked();

            public abstract IntValue ToSByteChecked();

            public abstract IntValue AsInt16Checked();

            public abstract IntValue ToInt16Checked();

            public abstract IntValue AsInt32Checked();

            public abstract IntValue ToInt32Checked();

            public abstract LongValue AsInt64Checked();

            public abstract LongValue ToInt64Checked();

            public abstract IntValue AsByteChecked();

            public abstract IntValue ToByteChecked();

            public abstract IntValue AsUInt16Checked();

            public abstract IntValue ToUInt16Checked();

            public abstract IntValue AsUInt32Checked();

            public abstract IntValue ToUInt32Checked();

            public abstract LongValue AsUInt64Checked();

            public abstract LongValue ToUInt64Checked();

            public abstract FloatValue AsSingle();

            public abstract FloatValue AsDouble();

            public abstract FloatValue ToDouble();

            public abstract NativePointerValue AsIntPtr();

            public abstract NativePointerValue AsUIntPtr();

            public abstract NativePointerValue AsIntPtrChecked();

            public abstract NativePointerValue AsUIntPtrChecked();

            public abstract NativePointerValue ToIntPtrChecked();

            public abstract NativePointerValue ToUIntPtrChecked();

            /// <summary>
            /// The binary members below take the other operand as a plain StackValue and return
            /// one, so the result's class is not fixed by the signature; NumberTests.NativeOps
            /// mixes native ints with int32s.
            /// </summary>
            public abstract StackValue Negate();

            public abstract StackValue Add(StackValue other);

            public abstract StackValue AddChecked(StackValue other);

            /// <summary>
            /// The checked Unsigned forms treat both operands as unsigned, so 0u - 1u must throw
            /// rather than wrap.
            /// </summary>
            public abstract StackValue AddCheckedUnsigned(StackValue other);

            public abstract StackValue Subtract(StackValue other);

            public abstract StackValue SubtractChecked(StackValue other);

            public abstract StackValue SubtractCheckedUnsigned(StackValue other);

            public abstract StackValue Multiply(StackValue other);

            public abstract StackValue MultiplyChecked(StackValue other);

            public abstract StackValue MultiplyCheckedUnsigned(StackValue other);

            public abstract StackValue Divide(StackValue other);

            public abstract StackValue DivideUnsigned(StackValue other);

            public abstract StackValue Remainder(StackValue other);

            public abstract StackValue RemainderUnsigned(StackValue other);

            public abstract StackValue And(StackValue other);

            public abstract StackValue Or(StackValue other);

            public abstract StackValue Not();

            public abstract StackValue Xor(StackValue other);

            public abstract StackValue ShiftLeft(StackValue other);

            public abstract StackValue ShiftRight(StackValue other);

            public abstract StackValue ShiftRightUnsigned(StackValue other);

            /// <summary>
            /// Ordered comparisons return a bool rather than an entry. NumberTests.Branches runs
            /// the float forms with NaN, for which every ordered comparison is false.
            /// </summary>
            public abstract bool IsGreaterOrEqual(StackValue other);

            public abstract bool IsGreaterOrEqualUnsigned(StackValue other);

            public abstract bool IsGreaterThan(StackValue other);

            public abstract bool IsGreaterThanUnsigned(StackValue other);

            public abstract bool IsLessOrEqual(StackValue other);

            public abstract bool IsLessOrEqualUnsigned(StackValue other);

            public abstract bool IsLessThan(StackValue other);

            public abstract bool IsLessThanUnsigned(StackValue other);
        }

        /// <summary>
        /// The entry of a by-ref parameter: reads and writes go to the entry it holds, which
        /// Invoke copies back into the caller's arguments after the run.
        /// </summary>
        private class ByRefValue : IValueHolder
        {
            /// <summary>
            /// The entry the parameter currently holds; writes replace it rather than change it in
            /// place.
            /// </summary>
            private StackValue value;
            /// <summary>
            /// Fixed at construction; only GetValue reads it.
            /// </summary>
            private Type type;

            public ByRefValue(StackValue value, Type type)
            {
                this.value = value;
                this.type = type;
                // Tagged Reference, so Kind-based tests such as IsInt32 or IsObject answer false
                // for the holder even when it holds a matching entry; IsInteger and IsTrue are
                // overridden to look through.
                Kind = HandleKind.Reference;
            }

            internal override IntPtr GetAddress()
            {
                // A by-ref parameter entry has no native address to hand out, so asking for one
                // fails.
                throw new NotSupportedException();
            }

            internal override void Attach(StackValue other)
            {
                // Attach, Assign and StoreValue all end in the same replacement of the held entry.
                StoreValue(other);
            }

            internal override void Assign(StackValue other)
            {
                StoreValue(other);
            }

            internal override void StoreValue(StackValue other)
            {
                value = other;
            }

            /// <summary>
            /// With no type asked for, the entry is read as the parameter's element type.
            /// </summary>
            internal override object GetValue(Type type)
            {
                // A type the caller does give wins over the stored one.
                return value.GetValue(type ?? this.type);
            }

            internal override StackValue Unwrap()
            {
                return value.Unwrap();
            }

            internal override bool IsInteger()
            {
                return Unwrap().IsInteger();
            }

            internal override bool IsEqual(StackValue other)
            {
                // Compared against this holder itself rather than against the entry it holds.
                return other == this;
            }

            internal override bool IsNotEqual(StackValue other)
            {
                return other != this;
            }

            internal override bool IsTrue()
            {
                return Unwrap().IsTrue();
            }
        }
    }
}
