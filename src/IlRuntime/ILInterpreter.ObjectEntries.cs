/*
 * Converts boxed runtime values into typed interpreter stack entries, and defines the entry kinds
 * for object references and strings. FromObject classifies the declared target type and the
 * runtime type of the value, then picks one entry per accepted pair of kinds. When the declared
 * type is by-ref, it wraps the result afterwards. Enum values are routed through WrapObject, which
 * calls back into FromObject with the enum's underlying type and keeps the result only when it is
 * an operand. ObjectReference can hold either a plain object or another StackValue, and its
 * Attach, GetValue, Unwrap and IsTrue follow that nesting down to the innermost entry.
 */
using System;

namespace IlRuntime
{
    internal partial class ILInterpreter
    {
        internal abstract partial class StackValue
        {
            /// <summary>
            /// Builds a stack entry of the given type from a runtime value. Only the source and target
            /// kind pairs listed below are accepted, and every other pair throws
            /// InvalidCastException. A null value gives source kind None, so numeric, pointer and float
            /// targets throw on null.
            /// </summary>
            internal static StackValue FromObject(Type type, object value)
            {
                // The target kind comes from the declared type and the source kind from the
                // value's runtime type, so they can differ. For example, a boxed int with target
                // typeof(long) gives target Int64 and source Int32, and that pair throws.
                PrimitiveKind targetKind = ClassifyType(type);
                // Stays None for a null value. A non-null value whose type ClassifyType maps to
                // None also gets None, so both take the same cases below.
                PrimitiveKind sourceKind = PrimitiveKind.None;
                if (value != null)
                {
                    sourceKind = ClassifyType(value.GetType());
                }
                StackValue result = null;
                switch (targetKind)
                {
                    case PrimitiveKind.None:
                        throw new InvalidCastException();
                    case PrimitiveKind.Char:
                        switch (sourceKind)
                        {
                            case PrimitiveKind.Char:
                                // Char targets are not narrowed to 16 bits: an Int32 of 70000 is
                                // stored as 70000, tagged Char. Only the StackType tag records the
                                // char kind.
                                result = new IntValue((int)((char)value), StackType.Char);
                                break;
                            case PrimitiveKind.Byte:
                                result = new IntValue((int)((byte)value), StackType.Char);
                                break;
                            case PrimitiveKind.SByte:
                                result = new IntValue((int)((sbyte)value), StackType.Char);
                                break;
                            case PrimitiveKind.UInt16:
                                result = new IntValue((int)((ushort)value), StackType.Char);
                                break;
                            case PrimitiveKind.Int16:
                                result = new IntValue((int)((short)value), StackType.Char);
                                break;
                            case PrimitiveKind.UInt32:
                                result = new IntValue((int)((uint)value), StackType.Char);
                                break;
                            case PrimitiveKind.Int32:
                                result = new IntValue((int)value, StackType.Char);
                                break;
                            default:
                                throw new InvalidCastException();
                        }

                        break;
                    case PrimitiveKind.String:
                        // A non-string or null value gives a StringValue with null Text rather than an
                        // exception.
                        result = new StringValue(value as string);
                        break;
                    case PrimitiveKind.Byte:
                        switch (sourceKind)
                        {
                            case PrimitiveKind.Byte:
                                result = new IntValue((int)((byte)value), StackType.Byte);
                                break;
                            case PrimitiveKind.Char:
                                result = new IntValue((int)((byte)((char)value)), StackType.Byte);
                                break;
                            case PrimitiveKind.Boolean:
                                result = new IntValue(((bool)value) ? 1 : 0, StackType.Byte);
                                break;
                            case PrimitiveKind.SByte:
                                // The sbyte bits are reinterpreted, so -1 becomes 255 in an
                                // unchecked context.
                                result = new IntValue((int)((byte)((sbyte)value)), StackType.Byte);
                                break;
                            default:
                                throw new InvalidCastException();
                        }

                        break;
                    case PrimitiveKind.SByte:
                        switch (sourceKind)
                        {
                            case PrimitiveKind.SByte:
                                result = new IntValue((int)((sbyte)value), StackType.SByte);
                                break;
                            case PrimitiveKind.Char:
                                result = new IntValue((int)((sbyte)((char)value)), StackType.SByte);
                                break;
                            case PrimitiveKind.Boolean:
                                result = new IntValue(((bool)value) ? 1 : 0, StackType.SByte);
                                break;
                            case PrimitiveKind.Byte:
                                // A byte of 200 becomes -56 in an unchecked context.
                                result = new IntValue((int)((sbyte)((byte)value)), StackType.SByte);
                                break;
                            default:
                                throw new InvalidCastException();
                        }

                        break;
                    case PrimitiveKind.UInt16:
                        // UInt16 accepts no Byte or Int16 source, so a boxed byte throws here even
                        // though it would fit.
                        switch (sourceKind)
                        {
                            case PrimitiveKind.UInt16:
                                result = new IntValue((int)((ushort)value), StackType.UInt16);
                                break;
                            case PrimitiveKind.Char:
                                result = new IntValue((int)((char)value), StackType.UInt16);
                                break;
                            case PrimitiveKind.Boolean:
                                result = new IntValue(((bool)value) ? 1 : 0, StackType.UInt16);
                                break;
                            default:
                                throw new InvalidCastException();
                        }

                        break;
                    case PrimitiveKind.Int16:
                        // Only Int16, Char and Boolean sources are accepted; a boxed byte or sbyte
                        // throws.
                        switch (sourceKind)
                        {
                            case PrimitiveKind.Int16:
                                result = new IntValue((int)((short)value), StackType.Int16);
                                break;
                            case PrimitiveKind.Char:
                                result = new IntValue((int)((short)((char)value)), StackType.Int16);
                                break;
                            case PrimitiveKind.Boolean:
                                result = new IntValue(((bool)value) ? 1 : 0, StackType.Int16);
                                break;
                            default:
                                throw new InvalidCastException();
                        }

                        break;
                    case PrimitiveKind.UInt32:
                        switch (sourceKind)
                        {
                            case PrimitiveKind.UInt32:
                                result = new IntValue((uint)value, StackType.UInt32);
                                break;
                            case PrimitiveKind.Char:
                                result = new IntValue((uint)((char)value), StackType.UInt32);
                                break;
                            case PrimitiveKind.Boolean:
                                result = new IntValue(((bool)value) ? 1u : 0u, StackType.UInt32);
                                break;
                            default:
                                throw new InvalidCastException();
                        }

                        break;
                    case PrimitiveKind.Int32:
                        // A boxed short, byte or uint throws for an Int32 target; only an exact
                        // Int32, a Char or a Boolean converts.
                        switch (sourceKind)
                        {
                            case PrimitiveKind.Int32:
                                result = new IntValue((int)value, StackType.Int32);
                                break;
                            case PrimitiveKind.Char:
                                result = new IntValue((int)((char)value), StackType.Int32);
                                break;
                            case PrimitiveKind.Boolean:
                                result = new IntValue(((bool)value) ? 1 : 0, StackType.Int32);
                                break;
                            default:
                                throw new InvalidCastException();
                        }

                        break;
                    case PrimitiveKind.UInt64:
                        // 64-bit targets produce LongValue entries. An Int64 source for a UInt64
                        // target, or the reverse, throws.
                        switch (sourceKind)
                        {
                            case PrimitiveKind.UInt64:
                                result = new LongValue((ulong)value, StackType.UInt64);
                                break;
                            case PrimitiveKind.Char:
                                result = new LongValue((ulong)((char)value), StackType.UInt64);
                                break;
                            case PrimitiveKind.Boolean:
                                result = new LongValue(((bool)value) ? 1uL : 0uL, StackType.UInt64);
                                break;
                            default:
                                throw new InvalidCastException();
                        }

                        break;
                    case PrimitiveKind.Int64:
                        switch (sourceKind)
                        {
                            case PrimitiveKind.Int64:
                                result = new LongValue((long)value, StackType.Int64);
                                break;
                            case PrimitiveKind.Char:
                                result = new LongValue((long)((char)value), StackType.Int64);
                                break;
                            case PrimitiveKind.Boolean:
                                result = new LongValue(((bool)value) ? 1L : 0L, StackType.Int64);
                                break;
                            default:
                                throw new InvalidCastException();
                        }

                        break;
                    case PrimitiveKind.Boolean:
                        // Boolean is the only target that tests integer sources against zero. An
                        // Int64 of 5 gives true and 0 gives false.
                        switch (sourceKind)
                        {
                            case PrimitiveKind.Boolean:
                                result = new IntValue((bool)value);
                                break;
                            case PrimitiveKind.None:
                                // Reached both by a null value and by a non-null value whose type
                                // classifies as None, and both give false.
                                result = new IntValue(false);
                                break;
                            case PrimitiveKind.Byte:
                                result = new IntValue((byte)value != 0);
                                break;
                            case PrimitiveKind.SByte:
                                result = new IntValue((sbyte)value != 0);
                                break;
                            case PrimitiveKind.UInt16:
                                result = new IntValue((ushort)value != 0);
                                break;
                            case PrimitiveKind.Int16:
                                result = new IntValue((short)value != 0);
                                break;
                            case PrimitiveKind.UInt32:
                                result = new IntValue((uint)value != 0);
                                break;
                            case PrimitiveKind.Int32:
                                result = new IntValue((int)value != 0);
                                break;
                            case PrimitiveKind.UInt64:
                                result = new IntValue((ulong)value != 0);
                                break;
                            case PrimitiveKind.Int64:
                                result = new IntValue((long)value != 0);
                                break;
                            // These sources throw even though they are non-null, so a char or a
                            // floating-point value is never turned into a boolean.
                            case PrimitiveKind.IntPtr:
                            case PrimitiveKind.UIntPtr:
                            case PrimitiveKind.Single:
                            case PrimitiveKind.Double:
                            case PrimitiveKind.String:
                            case PrimitiveKind.Char:
                            case PrimitiveKind.ValueType:
                                throw new InvalidCastException();
                            // Any remaining kind reports whether the value is non-null.
                            default:
                                // A null value always takes the None case above, so this branch
                                // sees only non-null values and yields true, for example for an
                                // Object or Enum source.
                                result = new IntValue(value != null);
                                break;
                        }

                        break;
                    case PrimitiveKind.IntPtr:
                        // Pointer and floating-point targets need exactly the same source kind. A
                        // UIntPtr source for an IntPtr target throws, and a boxed float for a
                        // Double target throws rather than widening.
                        if (sourceKind == PrimitiveKind.IntPtr)
                        {
                            result = new NativePointerValue((nint)value);
                            break;
                        }

                        throw new InvalidCastException();
                    case PrimitiveKind.UIntPtr:
                        if (sourceKind == PrimitiveKind.UIntPtr)
                        {
                            result = new NativePointerValue((nuint)value);
                            break;
                        }

                        throw new InvalidCastException();
                    case PrimitiveKind.Single:
                        if (sourceKind == PrimitiveKind.Single)
                        {
                            result = new FloatValue((float)value);
                            break;
                        }

                        throw new InvalidCastException();
                    case PrimitiveKind.Double:
                        if (sourceKind == PrimitiveKind.Double)
                        {
                            result = new FloatValue((double)value);
                            break;
                        }

                        throw new InvalidCastException();
                    case PrimitiveKind.Object:
                        // A char source is wrapped directly. Every other source, null included,
                        // goes through WrapObject, which turns enum values into numeric entries.
                        if (sourceKind == PrimitiveKind.Char)
                        {
                            result = new ObjectReference(value);
                            break;
                        }

                        result = WrapObject(value);
                        break;
                    // For a non-enum struct or a null value, WrapObject ends in an ObjectReference
                    // holding the value as given.
                    case PrimitiveKind.ValueType:
                    case PrimitiveKind.Enum:
                        result = WrapObject(value);
                        break;
                }

                // The entry is built first, using whatever kind ClassifyType gave the by-ref type
                // itself. It is then wrapped together with the element type, for example int for
                // typeof(int).MakeByRefType().
                if (type.IsByRef)
                {
                    result = new ByRefValue(result, type.GetElementType());
                }

                return result;
            }

            /// <summary>
            /// Example: for an enum whose underlying type is byte, holding 3, Convert.ChangeType
            /// gives the byte 3, and FromObject(typeof(byte), 3) gives an IntValue tagged Byte. The
            /// recursive call does not loop, because the underlying type is never itself an enum.
            /// </summary>
            private static StackValue WrapObject(object value)
            {
                if (value != null && value.GetType().IsEnum)
                {
                    Type underlyingType = Enum.GetUnderlyingType(value.GetType());
                    object number = Convert.ChangeType(value, underlyingType);
                    StackOperand operand = AsOperand(FromObject(underlyingType, number));
                    // If the numeric entry is not an operand even after unwrapping, the enum value
                    // stays boxed in an ObjectReference below.
                    if (operand != null)
                    {
                        return operand;
                    }
                }

                return new ObjectReference(value);
            }

            /// <summary>
            /// Returns the entry itself when it is a StackOperand. Otherwise, for a container,
            /// returns the unwrapped inner entry if that is an operand, and null in every other
            /// case. The argument must be non-null, since IsContainer is called on it.
            /// </summary>
            private static StackOperand AsOperand(StackValue value)
            {
                StackOperand operand = value as StackOperand;
                if (operand == null && value.IsContainer())
                {
                    operand = (value.Unwrap() as StackOperand);
                }

                return operand;
            }
        }

        /// <summary>
        /// Holds either a plain object or a nested StackValue in Value. When TargetType is set, it
        /// replaces the type the caller passes to GetValue for a nested entry.
        /// </summary>
        private class ObjectReference : StackValue
        {
            public ObjectReference() : this(null)
            {
            }

            /// <summary>
            /// From another ObjectReference both fields are copied, so the two refer to the same
            /// held object. From any other entry, its innermost entry is stored via Unwrap and
            /// TargetType keeps its old value. The argument must be non-null.
            /// </summary>
            internal override void Attach(StackValue entry)
            {
                if (entry is ObjectReference other)
                {
                    Value = other.Value;
                    TargetType = other.TargetType;
                    return;
                }

                Value = entry.Unwrap();
            }

            /// <summary>
            /// Assignment and attachment behave the same way for object references.
            /// </summary>
            internal override void Assign(StackValue other)
            {
                Attach(other);
            }

            /// <summary>
            /// TargetType is left null, so GetValue uses the type the caller supplies.
            /// </summary>
            public ObjectReference(object value) : base(HandleKind.Object)
            {
                Value = value;
                TargetType = null;
            }

            public ObjectReference(object value, Type targetType) : base(HandleKind.Object)
            {
                Value = value;
                TargetType = targetType;
            }

            public override string ToString()
            {
                if (Value != null)
                {
                    return Value.ToString();
                }

                // A null reference prints as the text of ArithmeticFault.NullValue, not as an
                // empty string.
                return ArithmeticFault.NullValue.ToString();
            }

            internal override object GetValue(Type type)
            {
                // A null Value returns null for any requested type, including value types.
                if (Value == null)
                {
                    return null;
                }

                // A by-ref request is answered with the element type, so int& is treated as int.
                if (type != null && type.IsByRef)
                {
                    type = type.GetElementType();
                }

                // A plain object is returned unchanged unless it is a reflection member requested
                // as a runtime handle. Other type mismatches are not converted: a boxed int
                // requested as long comes back as a boxed int.
                if (!(Value is StackValue))
                {
                    object held = Value;
                    if (held != null && type != null && held.GetType() != type)
                    {
                        // Maps reflection objects to handles when a handle type is requested. For
                        // example, a FieldInfo asked for as RuntimeFieldHandle returns its
                        // FieldHandle, and a Type asked for as RuntimeTypeHandle returns its
                        // TypeHandle.
                        if (type == typeof(RuntimeFieldHandle) && held is System.Reflection.FieldInfo)
                        {
                            held = ((System.Reflection.FieldInfo)held).FieldHandle;
                        }
                        else if (type == typeof(RuntimeTypeHandle) && held is Type)
                        {
                            held = ((Type)held).TypeHandle;
                        }
                        else if (type == typeof(RuntimeMethodHandle) && held is System.Reflection.MethodBase)
                        {
                            held = ((System.Reflection.MethodBase)held).MethodHandle;
                        }
                    }

                    return held;
                }

                // With TargetType set, the nested entry is read with TargetType, the caller's type
                // is ignored, and the handle mapping below is skipped.
                if (TargetType != null)
                {
                    return ((StackValue)Value).GetValue(TargetType);
                }

                // Without TargetType, the nested entry is read with the caller's type, and the
                // result gets the same handle mapping as a plain object.
                object result = ((StackValue)Value).GetValue(type);
                if (result != null && type != null && result.GetType() != type)
                {
                    if (type == typeof(RuntimeFieldHandle) && result is System.Reflection.FieldInfo)
                    {
                        result = ((System.Reflection.FieldInfo)result).FieldHandle;
                    }
                    else if (type == typeof(RuntimeTypeHandle) && result is Type)
                    {
                        result = ((Type)result).TypeHandle;
                    }
                    else if (type == typeof(RuntimeMethodHandle) && result is System.Reflection.MethodBase)
                    {
                        result = ((System.Reflection.MethodBase)result).MethodHandle;
                    }
                }

                return result;
            }

            internal override bool IsEqual(StackValue other)
            {
                // When the other side is a container, the comparison is handed to it with this
                // entry as the argument, which relies on containers implementing IValueHolder.
                if (other.IsContainer())
                {
                    return ((IValueHolder)other).IsEqual(this);
                }

                // The object == operator compares references. Two references to the same instance
                // are equal, two nulls are equal, and two separately boxed 5s are not.
                return GetValue(null) == other.GetValue(null);
            }

            internal override bool IsNotEqual(StackValue other)
            {
                // Mirrors IsEqual: the container decides when there is one, otherwise reference
                // inequality of the held values is used.
                if (other.IsContainer())
                {
                    return ((IValueHolder)other).IsNotEqual(this);
                }

                return GetValue(null) != other.GetValue(null);
            }

            internal override StackValue Unwrap()
            {
                // Follows nested entries recursively. An ObjectReference holding another
                // ObjectReference that holds an IntValue returns whatever that IntValue's Unwrap
                // returns.
                StackValue inner = Value as StackValue;
                if (inner == null)
                {
                    // A plain object or a null Value ends the chain at this reference.
                    return this;
                }

                return inner.Unwrap();
            }

            internal override bool IsTrue()
            {
                // A null reference is false.
                if (Value == null)
                {
                    return false;
                }

                StackValue inner = Value as StackValue;
                if (inner != null)
                {
                    // A nested entry counts as true when its value read with no type is non-null.
                    if (inner.GetValue(null) != null)
                    {
                        return true;
                    }

                    return false;
                }

                // Any plain non-null object is true.
                return true;
            }

            /// <summary>
            /// Either a boxed plain object or another StackValue; null stands for a null reference.
            /// </summary>
            public object Value;

            /// <summary>
            /// Set only by the two-argument constructor or copied by Attach from another
            /// ObjectReference.
            /// </summary>
            public Type TargetType;
        }

        private partial class StringValue : StackValue
        {
            /// <summary>
            /// Text may be null, which FromObject produces for a null or non-string value with a
            /// String target.
            /// </summary>
            public StringValue(string text) : base(HandleKind.String)
            {
                Text = text;
            }

            internal override void Attach(StackValue other)
            {
                // Throws InvalidCastException when the other entry is not a StringValue. Otherwise
                // it copies the string reference, not the characters.
                Text = ((StringValue)other).Text;
            }

            internal override void Assign(StackValue other)
            {
                Attach(other);
            }

            /// <summary>
            /// May be null.
            /// </summary>
            public string Text;
        }
    }
}
