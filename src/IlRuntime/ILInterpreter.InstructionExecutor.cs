/*
 * Runs a method's IL one frame at a time. Invoke wraps the target and arguments as stack entries,
 * runs an InstructionExecutor over the method's frames, then writes by-ref arguments back and
 * converts the result to the return type. Run steps through MethodBody.Frames by index: each
 * opcode pushes and pops entries on one evaluation stack, reads or replaces argument and local
 * slots, or sets the next frame index for a branch. Addresses of locals, fields and array elements
 * are stack entries whose Attach stores through them. Calls and object creation go out to the CLR
 * through reflection.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace IlRuntime
{
    internal partial class ILInterpreter
    {
        /// <summary>
        /// Runs a method's IL as MethodBase.Invoke would run the method: the result comes back as
        /// an object, and by-ref arguments are written back into arguments.
        /// </summary>
        internal static object Invoke(MethodBase method, object target, object[] arguments)
        {
            ParameterInfo[] parameters = method.GetParameters();
            // Instance methods keep the target in slot 0, so ldarg.0 reads it and parameter i sits
            // at slot first + i.
            int first = method.IsStatic ? 0 : 1;
            StackValue[] entries = new StackValue[first + parameters.Length];
            if (!method.IsStatic)
            {
                entries[0] = StackValue.FromObject(method.DeclaringType, target);
            }
            for (int i = 0; i < parameters.Length; i++)
            {
                // arguments must hold at least one entry per parameter; each entry is wrapped as
                // its parameter's declared type.
                entries[first + i] = StackValue.FromObject(parameters[i].ParameterType, arguments[i]);
            }
            // The executor keeps this same entries array as its argument slots, so a starg made
            // during Run is seen by the write-back loop below.
            StackValue result = new InstructionExecutor(new MethodBody(method), entries).Run();
            for (int i = 0; i < parameters.Length; i++)
            {
                if (parameters[i].ParameterType.IsByRef)
                {
                    // Only by-ref parameters are copied back into the caller's array; arguments
                    // passed by value keep their original objects.
                    arguments[i] = entries[first + i].GetValue(null);
                }
            }
            MethodInfo info = method as MethodInfo;
            // Constructors are not MethodInfo, so they return null here just as void methods do.
            if (info == null || info.ReturnType == typeof(void))
            {
                return null;
            }
            return result.GetValue(info.ReturnType);
        }

        /// <summary>
        /// Holds a method's frames, its arguments, its locals (Locals) and the evaluation stack,
        /// and runs the frames. Each instruction is the call of the stack entries' method that
        /// stands for it; an instruction it does not run throws InterpreterException.
        /// </summary>
        internal class InstructionExecutor
        {
            /// <summary>
            /// Supplies the frames that Run indexes and the local slot count used to size Locals.
            /// </summary>
            internal MethodBody MethodBody;
            /// <summary>
            /// Local slots start as null entries and are replaced whole by each stloc; ldloca
            /// pushes an address built from a slot index and this executor.
            /// </summary>
            internal StackValue[] Locals;
            /// <summary>
            /// The array passed in by Invoke, not a copy, so argument stores land in the caller's
            /// array.
            /// </summary>
            private StackValue[] arguments;
            private Stack<StackValue> stack = new Stack<StackValue>();

            internal InstructionExecutor(MethodBody body, StackValue[] arguments)
            {
                MethodBody = body;
                Locals = new StackValue[body.LocalSlots.Length];
                this.arguments = arguments;
            }

            private void Binary(Func<StackOperand, StackValue, StackValue> operation)
            {
                // The right operand is on top because IL pushes the left one first. For 84 % 36
                // the stack holds 84 then 36, so right is 36 and 84.Remainder(36) is pushed. The
                // left entry is cast to StackOperand, so a non-numeric left entry throws
                // InvalidCastException.
                StackValue right = stack.Pop();
                stack.Push(operation((StackOperand)stack.Pop(), right));
            }

            private void Unary(Func<StackOperand, StackValue> operation)
            {
                // Replaces the top entry with the operation's result; the left entry must be a
                // StackOperand.
                stack.Push(operation((StackOperand)stack.Pop()));
            }

            /// <summary>
            /// ceq, cgt and clt have no target and push what the comparison gives; a
            /// compare-and-branch goes to its target when the comparison holds.
            /// </summary>
            private void Decide(Frame frame, ref int next, Func<StackValue, StackValue, bool> comparison)
            {
                // Both operands are popped in every case; a branch leaves nothing on the stack.
                StackValue right = stack.Pop();
                bool holds = comparison(stack.Pop(), right);
                // A null operand marks ceq, cgt and clt. Branch frames must therefore always carry
                // a target.
                if (frame.operand == null)
                {
                    stack.Push(new IntValue(holds));
                }
                else if (holds)
                {
                    // The operand is an index into MethodBody.Frames, not a byte offset.
                    next = (int)frame.operand;
                }
            }

            /// <summary>
            /// The stack kinds of the types a number can be stored as.
            /// </summary>
            private static readonly Dictionary<Type, StackType> StoredKinds = new Dictionary<Type, StackType>
            {
                { typeof(bool), StackType.Boolean },
                { typeof(char), StackType.Char },
                { typeof(sbyte), StackType.SByte },
                { typeof(byte), StackType.Byte },
                { typeof(short), StackType.Int16 },
                { typeof(ushort), StackType.UInt16 },
                { typeof(int), StackType.Int32 },
                { typeof(uint), StackType.UInt32 },
                { typeof(long), StackType.Int64 },
                { typeof(ulong), StackType.UInt64 },
                { typeof(float), StackType.Float32 },
                { typeof(double), StackType.Float64 },
                { typeof(IntPtr), StackType.NativeInt },
                { typeof(UIntPtr), StackType.NativeUInt }
            };

            /// <summary>
            /// A number stored into a typed location is first brought to that type (an enum's
            /// underlying one); any other entry is stored as it is.
            /// </summary>
            private static StackValue Fit(StackValue value, Type type)
            {
                StackType kind;
                // An enum is looked up by its underlying type, so an enum field backed by byte
                // gets a Byte-kind value. A type missing from StoredKinds (object, decimal, a
                // struct) or an entry that is not a StackOperand (a reference, string or address)
                // falls through unchanged.
                if (value is StackOperand && StoredKinds.TryGetValue(type.IsEnum ? Enum.GetUnderlyingType(type) : type, out kind))
                {
                    // Storing the IntValue 65 into a char location gives a Char-kind operand, so
                    // the stored entry matches the location's width.
                    return ((StackOperand)value).ConvertTo(kind);
                }
                return value;
            }

            private static int Index(StackValue value)
            {
                // The entry is converted to Int32 first, so a native-int length from ldlen or
                // conv.i also works as an array size or index.
                return ((StackOperand)value).AsInt32().Parts.Int32Value;
            }

            /// <summary>
            /// Reads the value at the address on top of the stack: a native pointer's memory is read
            /// as the instruction's type, any other address gives the value it holds.
            /// </summary>
            private void LoadIndirect(Type type)
            {
                StackValue address = stack.Pop();
                // ldind.ref passes a null type, so it always takes the unwrap path even for a
                // native pointer.
                if (type != null && address.IsNativeInt())
                {
                    // PtrToStructure reads the pointed-to memory as the instruction's type, and
                    // the boxed result is wrapped as that type.
                    stack.Push(StackValue.FromObject(type, Marshal.PtrToStructure(((NativePointerValue)address).GetNativeInt(), type)));
                }
                else
                {
                    stack.Push(address.Unwrap());
                }
            }

            /// <summary>
            /// Stores the value on top of the stack through the address beneath it.
            /// </summary>
            private void StoreIndirect(Type type)
            {
                // The value is on top and the address beneath it, so the value is popped first.
                // stind.ref passes object, which Fit leaves unchanged.
                StackValue value = stack.Pop();
                stack.Pop().Attach(Fit(value, type));
            }

            /// <summary>
            /// An address of a value type: what is done through it is done on a copy of the value,
            /// which is then stored back through the address.
            /// </summary>
            private static bool InPlace(StackValue receiver, Type type)
            {
                // A reference-type receiver needs no write-back, because reflection works on the
                // object itself.
                return receiver.IsContainer() && type.IsValueType;
            }

            /// <summary>
            /// The object a call or a field write works on: a copy of the value at an address of a
            /// value type, else the object itself.
            /// </summary>
            private static object Receive(StackValue receiver, Type type)
            {
                object target = receiver.GetValue(type);
                // GetObjectValue gives a fresh box of a boxed value type, so reflection changes a
                // private copy. The caller must Attach that copy back, or the change is lost.
                return InPlace(receiver, type) ? RuntimeHelpers.GetObjectValue(target) : target;
            }

            /// <summary>
            /// Calls a CLR method or constructor through reflection: each argument is read as its
            /// parameter's type, an argument passed by reference gets the value the call left, and
            /// the result is wrapped as the return type.
            /// </summary>
            private void Call(MethodBase method, bool create)
            {
                ParameterInfo[] parameters = method.GetParameters();
                StackValue[] entries = new StackValue[parameters.Length];
                object[] values = new object[parameters.Length];
                // Arguments were pushed first to last, so the last one is on top and the loop
                // fills the arrays from the end.
                for (int i = parameters.Length - 1; i >= 0; i--)
                {
                    entries[i] = stack.Pop();
                    // entries keeps each popped entry, so a by-ref argument can later be updated
                    // through its address.
                    values[i] = entries[i].GetValue(parameters[i].ParameterType);
                }
                object result;
                Type type;
                if (create)
                {
                    // newobj has no receiver on the stack; the constructor creates the object.
                    // DoNotWrapExceptions lets the callee's own exception escape instead of a
                    // TargetInvocationException.
                    result = ((ConstructorInfo)method).Invoke(BindingFlags.DoNotWrapExceptions, null, values, null);
                    type = method.DeclaringType;
                }
                else if (method.IsConstructor && InPlace(stack.Peek(), method.DeclaringType))
                {
                    // The address is popped only here; in the next branch the receiver is popped
                    // as an ordinary instance.
                    stack.Pop().Attach(StackValue.FromObject(method.DeclaringType, ((ConstructorInfo)method).Invoke(BindingFlags.DoNotWrapExceptions, null, values, null)));
                    result = null;
                    type = typeof(void);
                }
                else
                {
                    // Static methods have no receiver entry, so nothing more is popped.
                    StackValue receiver = method.IsStatic ? null : stack.Pop();
                    object target = receiver == null ? null : Receive(receiver, method.DeclaringType);
                    // Reflection picks a virtual override by the target's runtime type, which is
                    // why call and callvirt can share this path.
                    result = method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, values, null);
                    // A method that changes a struct receiver changed the copy from Receive;
                    // storing it back through the address keeps the change.
                    if (receiver != null && InPlace(receiver, method.DeclaringType))
                    {
                        receiver.Attach(StackValue.FromObject(method.DeclaringType, target));
                    }
                    // A constructor reached by call on a class instance returns nothing, so it is
                    // treated as void.
                    type = method is MethodInfo ? ((MethodInfo)method).ReturnType : typeof(void);
                }
                for (int i = 0; i < parameters.Length; i++)
                {
                    if (parameters[i].ParameterType.IsByRef)
                    {
                        // Reflection writes the callee's by-ref results into values, and they are
                        // stored through the address entries the caller passed.
                        entries[i].Attach(StackValue.FromObject(parameters[i].ParameterType.GetElementType(), values[i]));
                    }
                }
                // Void calls push nothing, so the stack stays balanced for the next instruction.
                if (type != typeof(void))
                {
                    stack.Push(StackValue.FromObject(type, result));
                }
            }

            internal StackValue Run()
            {
                // next is the index of the frame to run. It is advanced before dispatch so that
                // ordinary instructions fall through, and branches overwrite it. The loop ends
                // only at ret or on an exception.
                int next = 0;
                while (true)
                {
                    Frame frame = MethodBody.Frames[next++];
                    switch (frame.opCode)
                    {
                        case OpCode.Nop:
                            break;
                        case OpCode.Ldarg_0:
                        case OpCode.Ldarg_1:
                        case OpCode.Ldarg_2:
                        case OpCode.Ldarg_3:
                            // The slot is the opcode's distance from Ldarg_0, so Ldarg_2 reads
                            // slot 2; this depends on the four OpCode members being declared in
                            // order.
                            stack.Push(arguments[frame.opCode - OpCode.Ldarg_0]);
                            break;
                        case OpCode.Ldarg_S:
                        case OpCode.Ldarg:
                            // The operand is unboxed as int, so frames must hold short-form
                            // indices as int too, or the cast throws InvalidCastException.
                            stack.Push(arguments[(int)frame.operand]);
                            break;
                        case OpCode.Starg_S:
                        case OpCode.Starg:
                            // Replaces the slot's entry in the array shared with Invoke instead of
                            // storing through it.
                            arguments[(int)frame.operand] = stack.Pop();
                            break;
                        case OpCode.Ldloc_0:
                        case OpCode.Ldloc_1:
                        case OpCode.Ldloc_2:
                        case OpCode.Ldloc_3:
                            // The same ordering rule as the ldarg forms: Ldloc_3 reads Locals[3].
                            stack.Push(Locals[frame.opCode - OpCode.Ldloc_0]);
                            break;
                        case OpCode.Ldloc_S:
                        case OpCode.Ldloc:
                            stack.Push(Locals[(int)frame.operand]);
                            break;
                        case OpCode.Stloc_0:
                        case OpCode.Stloc_1:
                        case OpCode.Stloc_2:
                        case OpCode.Stloc_3:
                            // The same ordering rule as the ldarg forms: Stloc_3 writes Locals[3].
                            Locals[frame.opCode - OpCode.Stloc_0] = stack.Pop();
                            break;
                        case OpCode.Stloc_S:
                        case OpCode.Stloc:
                            Locals[(int)frame.operand] = stack.Pop();
                            break;
                        case OpCode.Ldc_I4_M1:
                        case OpCode.Ldc_I4_0:
                        case OpCode.Ldc_I4_1:
                        case OpCode.Ldc_I4_2:
                        case OpCode.Ldc_I4_3:
                        case OpCode.Ldc_I4_4:
                        case OpCode.Ldc_I4_5:
                        case OpCode.Ldc_I4_6:
                        case OpCode.Ldc_I4_7:
                        case OpCode.Ldc_I4_8:
                            // The pushed number is the opcode's distance from Ldc_I4_0, so
                            // Ldc_I4_5 pushes 5, and Ldc_I4_M1 pushes -1 only if it is declared
                            // just before Ldc_I4_0.
                            stack.Push(new IntValue(frame.opCode - OpCode.Ldc_I4_0));
                            break;
                        case OpCode.Ldc_I4_S:
                        case OpCode.Ldc_I4:
                            // Ldc_I4_S's operand must also be a boxed int for this unboxing cast
                            // to succeed.
                            stack.Push(new IntValue((int)frame.operand));
                            break;
                        case OpCode.Ldc_I8:
                            stack.Push(new LongValue((long)frame.operand));
                            break;
                        case OpCode.Ldc_R4:
                            stack.Push(new FloatValue((float)frame.operand));
                            break;
                        case OpCode.Ldc_R8:
                            // Both ldc.r4 and ldc.r8 produce a FloatValue, so float and double
                            // constants share one stack kind.
                            stack.Push(new FloatValue((double)frame.operand));
                            break;
                        case OpCode.Dup:
                            StackValue top = stack.Peek();
                            // An operand gets its own duplicate. A reference or address is pushed
                            // again as the same entry, so both slots name the same object or
                            // location.
                            stack.Push(top is StackOperand ? ((StackOperand)top).Duplicate() : top);
                            break;
                        case OpCode.Pop:
                            stack.Pop();
                            break;
                        // The plain forms go to the basic operation, the _Ovf forms to the Checked
                        // ones, and the _Un forms to the Unsigned ones; all pop two entries and
                        // push one.
                        case OpCode.Add:
                            Binary((left, right) => left.Add(right));
                            break;
                        case OpCode.Add_Ovf:
                            Binary((left, right) => left.AddChecked(right));
                            break;
                        case OpCode.Add_Ovf_Un:
                            Binary((left, right) => left.AddCheckedUnsigned(right));
                            break;
                        case OpCode.Sub:
                            Binary((left, right) => left.Subtract(right));
                            break;
                        case OpCode.Sub_Ovf:
                            Binary((left, right) => left.SubtractChecked(right));
                            break;
                        case OpCode.Sub_Ovf_Un:
                            Binary((left, right) => left.SubtractCheckedUnsigned(right));
                            break;
                        case OpCode.Mul:
                            Binary((left, right) => left.Multiply(right));
                            break;
                        case OpCode.Mul_Ovf:
                            Binary((left, right) => left.MultiplyChecked(right));
                            break;
                        case OpCode.Mul_Ovf_Un:
                            Binary((left, right) => left.MultiplyCheckedUnsigned(right));
                            break;
                        case OpCode.Div:
                            Binary((left, right) => left.Divide(right));
                            break;
                        case OpCode.Div_Un:
                            Binary((left, right) => left.DivideUnsigned(right));
                            break;
                        case OpCode.Rem:
                            Binary((left, right) => left.Remainder(right));
                            break;
                        case OpCode.Rem_Un:
                            Binary((left, right) => left.RemainderUnsigned(right));
                            break;
                        case OpCode.And:
                            Binary((left, right) => left.And(right));
                            break;
                        case OpCode.Or:
                            Binary((left, right) => left.Or(right));
                            break;
                        case OpCode.Xor:
                            Binary((left, right) => left.Xor(right));
                            break;
                        case OpCode.Shl:
                            Binary((left, right) => left.ShiftLeft(right));
                            break;
                        case OpCode.Shr:
                            Binary((left, right) => left.ShiftRight(right));
                            break;
                        case OpCode.Shr_Un:
                            Binary((left, right) => left.ShiftRightUnsigned(right));
                            break;
                        case OpCode.Neg:
                            Unary(value => value.Negate());
                            break;
                        case OpCode.Not:
                            Unary(value => value.Not());
                            break;
                        // The plain conversions map to As… methods. Conv_R_Un and the _Un
                        // overflow-checked forms map to the To… methods, and the _Ovf forms to
                        // their Checked variants.
                        case OpCode.Conv_I1:
                            Unary(value => value.AsSByte());
                            break;
                        case OpCode.Conv_U1:
                            Unary(value => value.AsByte());
                            break;
                        case OpCode.Conv_I2:
                            Unary(value => value.AsInt16());
                            break;
                        case OpCode.Conv_U2:
                            Unary(value => value.AsUInt16());
                            break;
                        case OpCode.Conv_I4:
                            Unary(value => value.AsInt32());
                            break;
                        case OpCode.Conv_U4:
                            Unary(value => value.AsUInt32());
                            break;
                        case OpCode.Conv_I8:
                            Unary(value => value.AsInt64());
                            break;
                        case OpCode.Conv_U8:
                            Unary(value => value.AsUInt64());
                            break;
                        case OpCode.Conv_I:
                            Unary(value => value.AsIntPtr());
                            break;
                        case OpCode.Conv_U:
                            Unary(value => value.AsUIntPtr());
                            break;
                        case OpCode.Conv_R4:
                            Unary(value => value.AsSingle());
                            break;
                        case OpCode.Conv_R8:
                            Unary(value => value.AsDouble());
                            break;
                        case OpCode.Conv_R_Un:
                            Unary(value => value.ToDouble());
                            break;
                        case OpCode.Conv_Ovf_I1:
                            Unary(value => value.AsSByteChecked());
                            break;
                        case OpCode.Conv_Ovf_I1_Un:
                            Unary(value => value.ToSByteChecked());
                            break;
                        case OpCode.Conv_Ovf_U1:
                            Unary(value => value.AsByteChecked());
                            break;
                        case OpCode.Conv_Ovf_U1_Un:
                            Unary(value => value.ToByteChecked());
                            break;
                        case OpCode.Conv_Ovf_I2:
                            Unary(value => value.AsInt16Checked());
                            break;
                        case OpCode.Conv_Ovf_I2_Un:
                            Unary(value => value.ToInt16Checked());
                            break;
                        case OpCode.Conv_Ovf_U2:
                            Unary(value => value.AsUInt16Checked());
                            break;
                        case OpCode.Conv_Ovf_U2_Un:
                            Unary(value => value.ToUInt16Checked());
                            break;
                        case OpCode.Conv_Ovf_I4:
                            Unary(value => value.AsInt32Checked());
                            break;
                        case OpCode.Conv_Ovf_I4_Un:
                            Unary(value => value.ToInt32Checked());
                            break;
                        case OpCode.Conv_Ovf_U4:
                            Unary(value => value.AsUInt32Checked());
                            break;
                        case OpCode.Conv_Ovf_U4_Un:
                            Unary(value => value.ToUInt32Checked());
                            break;
                        case OpCode.Conv_Ovf_I8:
                            Unary(value => value.AsInt64Checked());
                            break;
                        case OpCode.Conv_Ovf_I8_Un:
                            Unary(value => value.ToInt64Checked());
                            break;
                        case OpCode.Conv_Ovf_U8:
                            Unary(value => value.AsUInt64Checked());
                            break;
                        case OpCode.Conv_Ovf_U8_Un:
                            Unary(value => value.ToUInt64Checked());
                            break;
                        case OpCode.Conv_Ovf_I:
                            Unary(value => value.AsIntPtrChecked());
                            break;
                        case OpCode.Conv_Ovf_U:
                            Unary(value => value.AsUIntPtrChecked());
                            break;
                        case OpCode.Conv_Ovf_I_Un:
                            Unary(value => value.ToIntPtrChecked());
                            break;
                        case OpCode.Conv_Ovf_U_Un:
                            Unary(value => value.ToUIntPtrChecked());
                            break;
                        case OpCode.Br_S:
                        case OpCode.Br:
                            // The operand is the target's index in Frames, the same as for every
                            // branch below.
                            next = (int)frame.operand;
                            break;
                        case OpCode.Brtrue_S:
                        case OpCode.Brtrue:
                            // Pops the condition even when the branch is not taken.
                            if (stack.Pop().IsTrue())
                            {
                                next = (int)frame.operand;
                            }
                            break;
                        case OpCode.Brfalse_S:
                        case OpCode.Brfalse:
                            if (!stack.Pop().IsTrue())
                            {
                                next = (int)frame.operand;
                            }
                            break;
                        case OpCode.Beq_S:
                        case OpCode.Beq:
                        // Branch and compare forms share a comparison; Decide tells them apart by
                        // whether the frame has an operand.
                        case OpCode.Ceq:
                            Decide(frame, ref next, (left, right) => left.IsEqual(right));
                            break;
                        case OpCode.Bne_Un_S:
                        case OpCode.Bne_Un:
                            // Like the equality test, this is called on the entry without a cast,
                            // so it also runs when the left entry is not a StackOperand.
                            Decide(frame, ref next, (left, right) => left.IsNotEqual(right));
                            break;
                        case OpCode.Bge_S:
                        case OpCode.Bge:
                            // Ordering tests cast the left entry to StackOperand, so they need a
                            // numeric left operand.
                            Decide(frame, ref next, (left, right) => ((StackOperand)left).IsGreaterOrEqual(right));
                            break;
                        case OpCode.Bge_Un_S:
                        case OpCode.Bge_Un:
                            Decide(frame, ref next, (left, right) => ((StackOperand)left).IsGreaterOrEqualUnsigned(right));
                            break;
                        case OpCode.Bgt_S:
                        case OpCode.Bgt:
                        case OpCode.Cgt:
                            Decide(frame, ref next, (left, right) => ((StackOperand)left).IsGreaterThan(right));
                            break;
                        case OpCode.Bgt_Un_S:
                        case OpCode.Bgt_Un:
                        case OpCode.Cgt_Un:
                            Decide(frame, ref next, (left, right) => ((StackOperand)left).IsGreaterThanUnsigned(right));
                            break;
                        case OpCode.Ble_S:
                        case OpCode.Ble:
                            Decide(frame, ref next, (left, right) => ((StackOperand)left).IsLessOrEqual(right));
                            break;
                        case OpCode.Ble_Un_S:
                        case OpCode.Ble_Un:
                            Decide(frame, ref next, (left, right) => ((StackOperand)left).IsLessOrEqualUnsigned(right));
                            break;
                        case OpCode.Blt_S:
                        case OpCode.Blt:
                        case OpCode.Clt:
                            Decide(frame, ref next, (left, right) => ((StackOperand)left).IsLessThan(right));
                            break;
                        case OpCode.Blt_Un_S:
                        case OpCode.Blt_Un:
                        case OpCode.Clt_Un:
                            Decide(frame, ref next, (left, right) => ((StackOperand)left).IsLessThanUnsigned(right));
                            break;
                        case OpCode.Ldloca_S:
                        case OpCode.Ldloca:
                            // The address is built from the slot index and this executor, not from
                            // the local's current entry.
                            stack.Push(new LocalReference((int)frame.operand, this));
                            break;
                        case OpCode.Ldind_I1:
                            LoadIndirect(typeof(sbyte));
                            break;
                        case OpCode.Ldind_U1:
                            LoadIndirect(typeof(byte));
                            break;
                        case OpCode.Ldind_I2:
                            LoadIndirect(typeof(short));
                            break;
                        case OpCode.Ldind_U2:
                            LoadIndirect(typeof(ushort));
                            break;
                        case OpCode.Ldind_I4:
                            LoadIndirect(typeof(int));
                            break;
                        case OpCode.Ldind_U4:
                            LoadIndirect(typeof(uint));
                            break;
                        case OpCode.Ldind_I8:
                            LoadIndirect(typeof(long));
                            break;
                        case OpCode.Ldind_I:
                            LoadIndirect(typeof(IntPtr));
                            break;
                        case OpCode.Ldind_R4:
                            LoadIndirect(typeof(float));
                            break;
                        case OpCode.Ldind_R8:
                            LoadIndirect(typeof(double));
                            break;
                        case OpCode.Ldind_Ref:
                            // A null type makes LoadIndirect return the held value for any
                            // address.
                            LoadIndirect(null);
                            break;
                        case OpCode.Stind_I1:
                            StoreIndirect(typeof(sbyte));
                            break;
                        case OpCode.Stind_I2:
                            StoreIndirect(typeof(short));
                            break;
                        case OpCode.Stind_I4:
                            StoreIndirect(typeof(int));
                            break;
                        case OpCode.Stind_I8:
                            StoreIndirect(typeof(long));
                            break;
                        case OpCode.Stind_R4:
                            StoreIndirect(typeof(float));
                            break;
                        case OpCode.Stind_R8:
                            StoreIndirect(typeof(double));
                            break;
                        case OpCode.Stind_I:
                            StoreIndirect(typeof(IntPtr));
                            break;
                        case OpCode.Stind_Ref:
                            // object is not in StoredKinds, so a reference is stored unchanged.
                            StoreIndirect(typeof(object));
                            break;
                        case OpCode.Newarr:
                            // The length is popped and read through Index. Array.CreateInstance
                            // throws ArgumentOutOfRangeException for a negative length.
                            stack.Push(new ObjectReference(Array.CreateInstance((Type)frame.operand, Index(stack.Pop()))));
                            break;
                        case OpCode.Ldlen:
                            // The length is pushed as a native-sized integer, and Index accepts it
                            // when used as an index.
                            stack.Push(new NativePointerValue((long)((Array)stack.Pop().GetValue(null)).Length));
                            break;
                        case OpCode.Ldelema:
                        case OpCode.Ldelem_I1:
                        case OpCode.Ldelem_U1:
                        case OpCode.Ldelem_I2:
                        case OpCode.Ldelem_U2:
                        case OpCode.Ldelem_I4:
                        case OpCode.Ldelem_U4:
                        case OpCode.Ldelem_I8:
                        case OpCode.Ldelem_I:
                        case OpCode.Ldelem_R4:
                        case OpCode.Ldelem_R8:
                        case OpCode.Ldelem_Ref:
                        case OpCode.Ldelem:
                            // The index is on top and the array beneath it. Every typed ldelem
                            // form reads the element as the array holds it; only ldelema keeps the
                            // address.
                            int index = Index(stack.Pop());
                            ArrayElementReference element = new ArrayElementReference(index, (Array)stack.Pop().GetValue(null));
                            stack.Push(frame.opCode == OpCode.Ldelema ? element : element.Unwrap());
                            break;
                        case OpCode.Stelem_I:
                        case OpCode.Stelem_I1:
                        case OpCode.Stelem_I2:
                        case OpCode.Stelem_I4:
                        case OpCode.Stelem_I8:
                        case OpCode.Stelem_R4:
                        case OpCode.Stelem_R8:
                        case OpCode.Stelem_Ref:
                        case OpCode.Stelem:
                            // Pops in reverse of the push order: the value, then the index, then
                            // the array.
                            StackValue item = stack.Pop();
                            index = Index(stack.Pop());
                            Array array = (Array)stack.Pop().GetValue(null);
                            // The array's actual element type decides the conversion, so storing
                            // 300 with stelem.i4 into a short[] first converts it to Int16 kind.
                            new ArrayElementReference(index, array).StoreValue(Fit(item, array.GetType().GetElementType()));
                            break;
                        case OpCode.Ldfld:
                            // Pops the instance, builds the field address on it, and pushes the
                            // field's current value.
                            stack.Push(new FieldReference((FieldInfo)frame.operand, stack.Pop()).Unwrap());
                            break;
                        case OpCode.Ldsfld:
                            // A static field has no owner, so nothing is popped.
                            stack.Push(new FieldReference((FieldInfo)frame.operand, null).Unwrap());
                            break;
                        case OpCode.Ldflda:
                            // Pushes the address itself, so later stores through it reach the
                            // field.
                            stack.Push(new FieldReference((FieldInfo)frame.operand, stack.Pop()));
                            break;
                        case OpCode.Ldsflda:
                            stack.Push(new FieldReference((FieldInfo)frame.operand, null));
                            break;
                        case OpCode.Stfld:
                        case OpCode.Stsfld:
                            FieldInfo field = (FieldInfo)frame.operand;
                            // The value is above the owner on the stack, so it is popped and
                            // fitted to the field's type first.
                            item = Fit(stack.Pop(), field.FieldType);
                            // stsfld shares this path; a static field has no owner entry to pop.
                            StackValue owner = field.IsStatic ? null : stack.Pop();
                            // A struct field is set through a value-type address on a copy, and
                            // the copy is then stored back. The break skips the general store
                            // below.
                            if (owner != null && InPlace(owner, field.DeclaringType))
                            {
                                object copy = Receive(owner, field.DeclaringType);
                                new FieldReference(field, copy).StoreValue(item);
                                owner.Attach(StackValue.FromObject(field.DeclaringType, copy));
                                break;
                            }
                            // A class instance or a static field is written directly.
                            new FieldReference(field, owner).StoreValue(item);
                            break;
                        case OpCode.Ldnull:
                            stack.Push(new ObjectReference(null));
                            break;
                        case OpCode.Ldstr:
                            stack.Push(new StringValue((string)frame.operand));
                            break;
                        case OpCode.Ldtoken:
                            // The frame's resolved operand object is pushed as a reference.
                            stack.Push(new ObjectReference(frame.operand));
                            break;
                        case OpCode.Box:
                            // The popped entry is wrapped together with the operand type.
                            stack.Push(new ObjectReference(stack.Pop(), (Type)frame.operand));
                            break;
                        case OpCode.Unbox_Any:
                            Type type = (Type)frame.operand;
                            // Reads the entry as the operand type and wraps it again, so the stack
                            // holds a value of that type.
                            stack.Push(StackValue.FromObject(type, stack.Pop().GetValue(type)));
                            break;
                        case OpCode.Call:
                        case OpCode.Callvirt:
                            // Both opcodes share Call, since reflection does the virtual dispatch.
                            Call((MethodBase)frame.operand, false);
                            break;
                        case OpCode.Newobj:
                            Call((MethodBase)frame.operand, true);
                            break;
                        case OpCode.Ret:
                            // A void method leaves an empty stack and returns null. Any entries
                            // below the top are dropped along with the executor.
                            return stack.Count > 0 ? stack.Pop() : null;
                        default:
                            // The frame's text goes into the exception message.
                            throw new InterpreterException(frame.ToString());
                    }
                }
            }
        }
    }
}
