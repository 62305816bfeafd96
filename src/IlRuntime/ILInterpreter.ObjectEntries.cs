using System;

namespace IlRuntime
{
    internal partial class ILInterpreter
    {
        internal abstract partial class StackValue
        {
            /// <summary>
            /// Builds a stack entry of type a from the runtime object b. Only the source and target
            /// kind pairs listed below are accepted, and every other pair throws
            /// InvalidCastException. A null b gives source kind None, so numeric, pointer and float
            /// targets throw on null.
            /// </summary>
            internal static StackValue FromObject(Type a, object b)
            {
                // The target kind decides the switch below, and the source kind selects which
                // conversion within it is allowed.
                PrimitiveKind targetKind = ClassifyType(a);
                PrimitiveKind sourceKind = PrimitiveKind.None;
                if (b != null)
                {
                    sourceKind = ClassifyType(b.GetType());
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
                                result = new IntValue((int)((char)b), StackType.Char);
                                break;
                            case PrimitiveKind.Byte:
                                result = new IntValue((int)((byte)b), StackType.Char);
                                break;
                            case PrimitiveKind.SByte:
                                // Sign-extended, so sbyte -1 is stored as -1 even though the tag
                                // is Char.
                                result = new IntValue((int)((sbyte)b), StackType.Char);
                                break;
                            case PrimitiveKind.UInt16:
                                result = new IntValue((int)((ushort)b), StackType.Char);
                                break;
                            case PrimitiveKind.Int16:
                                result = new IntValue((int)((short)b), StackType.Char);
                                break;
                            case PrimitiveKind.UInt32:
                                // In the default unchecked context, values above int.MaxValue
                                // wrap, e.g. 4294967295 becomes -1.
                                result = new IntValue((int)((uint)b), StackType.Char);
                                break;
                            case PrimitiveKind.Int32:
                                result = new IntValue((int)b, StackType.Char);
                                break;
                            default:
                                throw new InvalidCastException();
                        }

                        break;
                    case PrimitiveKind.String:
                        // A non-string or null b gives a StringValue with null Text rather than an
                        // exception.
                        result = new StringValue(b as string);
                        break;
                    case PrimitiveKind.Byte:
                        switch (sourceKind)
                        {
                            case PrimitiveKind.Byte:
                                result = new IntValue((int)((byte)b), StackType.Byte);
                                break;
                            case PrimitiveKind.Char:
                                // Keeps only the low 8 bits in the default unchecked context, e.g.
                                // char 321 becomes 65.
                                result = new IntValue((int)((byte)((char)b)), StackType.Byte);
                                break;
                            case PrimitiveKind.Boolean:
                                result = new IntValue(((bool)b) ? 1 : 0, StackType.Byte);
                                break;
                            case PrimitiveKind.SByte:
                                // Reinterprets the bits, e.g. sbyte -1 becomes 255.
                                result = new IntValue((int)((byte)((sbyte)b)), StackType.Byte);
                                break;
                            default:
                                throw new InvalidCastException();
                        }

                        break;
                    case PrimitiveKind.SByte:
                        switch (sourceKind)
                        {
                            case PrimitiveKind.SByte:
                                result = new IntValue((int)((sbyte)b), StackType.SByte);
                                break;
                            case PrimitiveKind.Char:
                                // Keeps the low 8 bits as signed, e.g. char 200 becomes -56.
                                result = new IntValue((int)((sbyte)((char)b)), StackType.SByte);
                                break;
                            case PrimitiveKind.Boolean:
                                result = new IntValue(((bool)b) ? 1 : 0, StackType.SByte);
                                break;
                            case PrimitiveKind.Byte:
                                // Reinterprets the bits, e.g. byte 200 becomes -56.
                                result = new IntValue((int)((sbyte)((byte)b)), StackType.SByte);
                                break;
                            default:
                                throw new InvalidCastException();
                        }

                        break;
                    case PrimitiveKind.UInt16:
                        switch (sourceKind)
                        {
                            case PrimitiveKind.UInt16:
                                result = new IntValue((int)((ushort)b), StackType.UInt16);
                                break;
                            case PrimitiveKind.Char:
                                result = new IntValue((int)((char)b), StackType.UInt16);
                                break;
                            case PrimitiveKind.Boolean:
                                result = new IntValue(((bool)b) ? 1 : 0, StackType.UInt16);
                                break;
                            default:
                                throw new InvalidCastException();
                        }

                        break;
                    case PrimitiveKind.Int16:
                        switch (sourceKind)
                        {
                            case PrimitiveKind.Int16:
                                result = new IntValue((int)((short)b), StackType.Int16);
                                break;
                            case PrimitiveKind.Char:
                                result = new IntValue((int)((short)((char)b)), StackType.Int16);
                                break;
                            case PrimitiveKind.Boolean:
                                result = new IntValue(((bool)b) ? 1 : 0, StackType.Int16);
                                break;
                            default:
                                throw new InvalidCastException();
                        }

                        break;
                    case PrimitiveKind.UInt32:
                        switch (sourceKind)
                        {
                            case PrimitiveKind.UInt32:
                                result = new IntValue((uint)b, StackType.UInt32);
                                break;
                            case PrimitiveKind.Char:
                                result = new IntValue((uint)((char)b), StackType.UInt32);
                                break;
                            case PrimitiveKind.Boolean:
                                // A bool source becomes 1 or 0, as for the other integer targets.
                                result = new IntValue(((bool)b) ? 1u : 0u, StackType.UInt32);
                                break;
                            default:
                                throw new InvalidCastException();
                        }

                        break;
                    case PrimitiveKind.Int32:
                        switch (sourceKind)
                        {
                            case PrimitiveKind.Int32:
                                result = new IntValue((int)b, StackType.Int32);
                                break;
                            case PrimitiveKind.Char:
                                result = new IntValue((int)((char)b), StackType.Int32);
                                break;
                            case PrimitiveKind.Boolean:
                                result = new IntValue(((bool)b) ? 1 : 0, StackType.Int32);
                                break;
                            default:
                                throw new InvalidCastException();
                        }

                        break;
                    case PrimitiveKind.UInt64:
                        switch (sourceKind)
                        {
                            case PrimitiveKind.UInt64:
                                result = new LongValue((ulong)b, StackType.UInt64);
                                break;
                            case PrimitiveKind.Char:
                                result = new LongValue((ulong)((char)b), StackType.UInt64);
                                break;
                            case PrimitiveKind.Boolean:
                                result = new LongValue(((bool)b) ? 1uL : 0uL, StackType.UInt64);
                                break;
                            default:
                                throw new InvalidCastException();
                        }

                        break;
                    case PrimitiveKind.Int64:
                        switch (sourceKind)
                        {
                            case PrimitiveKind.Int64:
                                result = new LongValue((long)b, StackType.Int64);
                                break;
                            case PrimitiveKind.Char:
                                result = new LongValue((long)((char)b), StackType.Int64);
                                break;
                            case PrimitiveKind.Boolean:
                                result = new LongValue(((bool)b) ? 1L : 0L, StackType.Int64);
                                break;
                            default:
                                throw new InvalidCastException();
                        }

                        break;
                    case PrimitiveKind.Boolean:
                        switch (sourceKind)
                        {
                            case PrimitiveKind.Boolean:
                                result = new IntValue((bool)b);
                                break;
                            // A null source reads as false.
                            case PrimitiveKind.None:
                                result = new IntValue(false);
                                break;
                            // Integer sources read as true exactly when non-zero.
                            case PrimitiveKind.Byte:
                                result = new IntValue((byte)b != 0);
                                break;
                            case PrimitiveKind.SByte:
                                result = new IntValue((sbyte)b != 0);
                                break;
                            case PrimitiveKind.UInt16:
                                result = new IntValue((ushort)b != 0);
                                break;
                            case PrimitiveKind.Int16:
                                result = new IntValue((short)b != 0);
                                break;
                            case PrimitiveKind.UInt32:
                                result = new IntValue((uint)b != 0);
                                break;
                            case PrimitiveKind.Int32:
                                result = new IntValue((int)b != 0);
                                break;
                            case PrimitiveKind.UInt64:
                                result = new IntValue((ulong)b != 0);
                                break;
                            case PrimitiveKind.Int64:
                                result = new IntValue((long)b != 0);
                                break;
                            // Pointer, floating, string, char and value-type sources have no
                            // boolean reading.
                            case PrimitiveKind.IntPtr:
                            case PrimitiveKind.UIntPtr:
                            case PrimitiveKind.Single:
                            case PrimitiveKind.Double:
                            case PrimitiveKind.String:
                            case PrimitiveKind.Char:
                            case PrimitiveKind.ValueType:
                                throw new InvalidCastException();
                            // Any remaining kind reports whether b is non-null.
                            default:
                                result = new IntValue(b != null);
                                break;
                        }

                        break;
                    case PrimitiveKind.IntPtr:
                        // The pointer and floating targets accept only their own kind, so a float
                        // source for a Double target throws.
                        if (sourceKind == PrimitiveKind.IntPtr)
                        {
                            result = new NativePointerValue((nint)b);
                            break;
                        }

                        throw new InvalidCastException();
                    case PrimitiveKind.UIntPtr:
                        if (sourceKind == PrimitiveKind.UIntPtr)
                        {
                            result = new NativePointerValue((nuint)b);
                            break;
                        }

                        throw new InvalidCastException();
                    case PrimitiveKind.Single:
                        if (sourceKind == PrimitiveKind.Single)
                        {
                            result = new FloatValue((float)b);
                            break;
                        }

                        throw new InvalidCastException();
                    case PrimitiveKind.Double:
                        if (sourceKind == PrimitiveKind.Double)
                        {
                            result = new FloatValue((double)b);
                            break;
                        }

                        throw new InvalidCastException();
                    case PrimitiveKind.Object:
                        // A char into an Object target is stored directly as a reference to the
                        // boxed char.
                        if (sourceKind == PrimitiveKind.Char)
                        {
                            result = new ObjectReference(b);
                            break;
                        }

                        result = WrapObject(b);
                        break;
                    // Value types and enums go through the same wrapping as objects, and only
                    // enums get reduced to numbers.
                    case PrimitiveKind.ValueType:
                    case PrimitiveKind.Enum:
                        result = WrapObject(b);
                        break;
                }

                // Applied after conversion, so every accepted path yields a ByRefValue holding the
                // converted entry and the element type.
                if (a.IsByRef)
                {
                    result = new ByRefValue(result, a.GetElementType());
                }

                return result;
            }

            /// <summary>
            /// Enums become their underlying number, so a value of an int-backed enum lands as an
            /// IntValue tagged Int32. Null and non-enum objects become a plain ObjectReference.
            /// </summary>
            private static StackValue WrapObject(object a)
            {
                if (a != null && a.GetType().IsEnum)
                {
                    Type underlyingType = Enum.GetUnderlyingType(a.GetType());
                    // Yields the boxed underlying integer, e.g. a byte-backed enum value 3 becomes
                    // (byte)3. FromObject then classifies it as Byte instead of Enum.
                    object b= Convert.ChangeType(a,underlyingType);
                    StackOperand operand = ToEnumValue(FromObject(underlyingType, b));
                    // If the converted entry is not an operand, even after unwrapping, the enum
                    // object itself is kept as a reference.
                    if (operand != null)
                    {
                        return operand as StackOperand;
                    }
                }

                return new ObjectReference(a);
            }

            /// <summary>
            /// Returns the entry itself when it is an operand, or the unwrapped content of a
            /// container. Otherwise it returns null.
            /// </summary>
            private static StackOperand ToEnumValue(StackValue a)
            {
                StackOperand operand = a as StackOperand;
                if (operand == null && a.IsContainer())
                {
                    operand = (a.Unwrap() as StackOperand);
                }

                return operand;
            }
        }

        /// <summary>
        /// Holds either a plain object or a nested stack entry in Value. TargetType, when set,
        /// fixes the type used to read a nested entry.
        /// </summary>
        private class ObjectReference : StackValue
        {
            public ObjectReference() : this((object)null)
            {
            }

            /// <summary>
            /// Copying from another reference takes both its value and its TargetType. Any other
            /// entry is stored unwrapped, and TargetType is left as it was.
            /// </summary>
            internal override void Attach(StackValue a)
            {
                if (a is ObjectReference other)
                {
                    Value = other.Value;
                    TargetType = other.TargetType;
                    return;
                }

                Value = a.Unwrap();
            }

            internal override void Assign(StackValue a)
            {
                Attach(a);
            }

            public ObjectReference(object a) : base(HandleKind.Object)
            {
                Value = a;
                TargetType = null;
            }

            public ObjectReference(object a, Type b) : base(HandleKind.Object)
            {
                Value = a;
                TargetType = b;
            }

            public override string ToString()
            {
                if (Value != null)
                {
                    return Value.ToString();
                }

                // A null Value prints the NullValue fault name instead of throwing.
                return ArithmeticFault.NullValue.ToString();
            }

            /// <summary>
            /// A by-ref request type is reduced to its element type first. Reflection objects are
            /// turned into runtime handles only when that handle type is requested, e.g. a
            /// FieldInfo asked for as RuntimeFieldHandle returns its FieldHandle. Other type
            /// mismatches come back unchanged.
            /// </summary>
            internal override object GetValue(Type a)
            {
                if (Value == null)
                {
                    return null;
                }

                if (a != null && a.IsByRef)
                {
                    a = a.GetElementType();
                }

                if (!(Value is StackValue))
                {
                    object obj2 = Value;
                    if (obj2 != null && a != null && obj2.GetType() != a)
                    {
                        if (a == typeof(RuntimeFieldHandle) && obj2 is System.Reflection.FieldInfo)
                        {
                            obj2 = ((System.Reflection.FieldInfo)obj2).FieldHandle;
                        }
                        else if (a == typeof(RuntimeTypeHandle) && obj2 is Type)
                        {
                            obj2 = ((Type)obj2).TypeHandle;
                        }
                        else if (a == typeof(RuntimeMethodHandle) && obj2 is System.Reflection.MethodBase)
                        {
                            obj2 = ((System.Reflection.MethodBase)obj2).MethodHandle;
                        }
                    }

                    return obj2;
                }

                // A stored TargetType overrides the requested type for a nested entry, and the
                // handle conversions below are then skipped.
                if (TargetType != null)
                {
                    return ((StackValue)Value).GetValue(TargetType);
                }

                object obj3 = ((StackValue)Value).GetValue(a);
                if (obj3 != null && a != null && obj3.GetType() != a)
                {
                    if (a == typeof(RuntimeFieldHandle) && obj3 is System.Reflection.FieldInfo)
                    {
                        obj3 = ((System.Reflection.FieldInfo)obj3).FieldHandle;
                    }
                    else if (a == typeof(RuntimeTypeHandle) && obj3 is Type)
                    {
                        obj3 = ((Type)obj3).TypeHandle;
                    }
                    else if (a == typeof(RuntimeMethodHandle) && obj3 is System.Reflection.MethodBase)
                    {
                        obj3 = ((System.Reflection.MethodBase)obj3).MethodHandle;
                    }
                }

                return obj3;
            }

            /// <summary>
            /// A container argument handles the comparison itself. Otherwise the objects are
            /// compared by reference, so two separately boxed 5s compare unequal.
            /// </summary>
            internal override bool IsEqual(StackValue a)
            {
                if (a.IsContainer())
                {
                    return ((IValueHolder)a).IsEqual(this);
                }

                object obj = GetValue(null);
                object obj2 = a.GetValue(null);
                return obj == obj2;
            }

            /// <summary>
            /// A container argument is asked to do the check itself.
            /// </summary>
            internal override bool IsNotEqual(StackValue a)
            {
                if (a.IsContainer())
                {
                    return ((IValueHolder)a).IsNotEqual(this);
                }

                object obj = GetValue(null);
                object obj2 = a.GetValue(null);
                return obj != obj2;
            }

            /// <summary>
            /// Follows nested references down to the innermost entry. When Value is a plain object,
            /// this reference itself is returned.
            /// </summary>
            internal override StackValue Unwrap()
            {
                StackValue inner = Value as StackValue;
                if (inner == null)
                {
                    return this;
                }

                return inner.Unwrap();
            }

            internal override bool IsTrue()
            {
                if (Value == null)
                {
                    return false;
                }

                StackValue inner = Value as StackValue;
                if (inner != null)
                {
                    if (inner.GetValue(null) != null)
                    {
                        return true;
                    }

                    return false;
                }

                return true;
            }

            public object Value;

            public Type TargetType;
        }

        private partial class StringValue : StackValue
        {
            public StringValue(string a) : base(HandleKind.String)
            {
                Text = a;
            }

            /// <summary>
            /// Accepts only another StringValue. Any other entry throws InvalidCastException on the
            /// cast, with no unwrapping as ObjectReference does.
            /// </summary>
            internal override void Attach(StackValue a)
            {
                Text = ((StringValue)a).Text;
            }

            internal override void Assign(StackValue a)
            {
                Attach(a);
            }

            public string Text;
        }
    }
}
