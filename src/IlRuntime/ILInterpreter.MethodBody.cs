/*
 * Turns a reflected method's IL bytes into an array of Frames the interpreter can step through by
 * index, plus one descriptor per local. A static table, built once by reflection over OpCodes,
 * gives each opcode value its operand layout and its OpCode name. The constructor walks the bytes,
 * decodes each operand in place, resolves string and metadata tokens through the method's module,
 * and records the byte offset where each instruction starts. Branches are collected along the way.
 * Once every offset is known, their byte targets are rewritten as frame indexes, so the walk must
 * finish before any branch is fixed up.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;

namespace IlRuntime
{
    internal partial class ILInterpreter
    {
        /// <summary>
        /// An IL instruction, under the name System.Reflection.Emit.OpCodes gives it and in the
        /// order of its value.
        /// </summary>
        internal enum OpCode
        {
            /// <summary>
            /// Names must match the OpCodes field names exactly, because ReadInstructions pairs the
            /// two with Enum.TryParse; a name spelled differently would leave its instruction out
            /// of the table.
            /// </summary>
            Nop, Break, Ldarg_0, Ldarg_1, Ldarg_2, Ldarg_3, Ldloc_0, Ldloc_1, Ldloc_2, Ldloc_3,
            Stloc_0, Stloc_1, Stloc_2, Stloc_3, Ldarg_S, Ldarga_S, Starg_S, Ldloc_S, Ldloca_S,
            Stloc_S, Ldnull, Ldc_I4_M1, Ldc_I4_0, Ldc_I4_1, Ldc_I4_2, Ldc_I4_3, Ldc_I4_4, Ldc_I4_5,
            Ldc_I4_6, Ldc_I4_7, Ldc_I4_8, Ldc_I4_S, Ldc_I4, Ldc_I8, Ldc_R4, Ldc_R8, Dup, Pop, Jmp,
            Call, Calli, Ret, Br_S, Brfalse_S, Brtrue_S, Beq_S, Bge_S, Bgt_S, Ble_S, Blt_S,
            Bne_Un_S, Bge_Un_S, Bgt_Un_S, Ble_Un_S, Blt_Un_S, Br, Brfalse, Brtrue, Beq, Bge, Bgt,
            Ble, Blt, Bne_Un, Bge_Un, Bgt_Un, Ble_Un, Blt_Un, Switch, Ldind_I1, Ldind_U1, Ldind_I2,
            Ldind_U2, Ldind_I4, Ldind_U4, Ldind_I8, Ldind_I, Ldind_R4, Ldind_R8, Ldind_Ref,
            Stind_Ref, Stind_I1, Stind_I2, Stind_I4, Stind_I8, Stind_R4, Stind_R8, Add, Sub, Mul,
            Div, Div_Un, Rem, Rem_Un, And, Or, Xor, Shl, Shr, Shr_Un, Neg, Not, Conv_I1, Conv_I2,
            Conv_I4, Conv_I8, Conv_R4, Conv_R8, Conv_U4, Conv_U8, Callvirt, Cpobj, Ldobj, Ldstr,
            Newobj, Castclass, Isinst, Conv_R_Un, Unbox, Throw, Ldfld, Ldflda, Stfld, Ldsfld,
            Ldsflda, Stsfld, Stobj, Conv_Ovf_I1_Un, Conv_Ovf_I2_Un, Conv_Ovf_I4_Un, Conv_Ovf_I8_Un,
            Conv_Ovf_U1_Un, Conv_Ovf_U2_Un, Conv_Ovf_U4_Un, Conv_Ovf_U8_Un, Conv_Ovf_I_Un,
            Conv_Ovf_U_Un, Box, Newarr, Ldlen, Ldelema, Ldelem_I1, Ldelem_U1, Ldelem_I2, Ldelem_U2,
            Ldelem_I4, Ldelem_U4, Ldelem_I8, Ldelem_I, Ldelem_R4, Ldelem_R8, Ldelem_Ref, Stelem_I,
            Stelem_I1, Stelem_I2, Stelem_I4, Stelem_I8, Stelem_R4, Stelem_R8, Stelem_Ref, Ldelem,
            Stelem, Unbox_Any, Conv_Ovf_I1, Conv_Ovf_U1, Conv_Ovf_I2, Conv_Ovf_U2, Conv_Ovf_I4,
            Conv_Ovf_U4, Conv_Ovf_I8, Conv_Ovf_U8, Refanyval, Ckfinite, Mkrefany, Ldtoken, Conv_U2,
            Conv_U1, Conv_I, Conv_Ovf_I, Conv_Ovf_U, Add_Ovf, Add_Ovf_Un, Mul_Ovf, Mul_Ovf_Un,
            Sub_Ovf, Sub_Ovf_Un, Endfinally, Leave, Leave_S, Stind_I, Conv_U, Arglist, Ceq, Cgt,
            Cgt_Un, Clt, Clt_Un, Ldftn, Ldvirtftn, Ldarg, Ldarga, Starg, Ldloc, Ldloca, Stloc,
            Localloc, Endfilter, Unaligned, Volatile, Tailcall, Initobj, Constrained, Cpblk,
            Initblk, Rethrow, Sizeof, Refanytype, Readonly
        }

        /// <summary>
        /// A local of the method. Flag bits in mask 226 mark a slot that holds a value; a by-ref
        /// local sets none of them, so an address stored into it stays an address.
        /// </summary>
        internal class SlotDescriptor
        {
            /// <summary>
            /// Set once from the local's type: 0 for a by-ref local and 2 for any other.
            /// </summary>
            internal byte Flags;

            internal SlotDescriptor(LocalVariableInfo local)
            {
                Flags = local.LocalType.IsByRef ? (byte)0 : (byte)2;
            }
        }

        /// <summary>
        /// A method's IL read into Frames, one an instruction, and its locals. A branch's operand
        /// is the index of the frame it goes to.
        /// </summary>
        internal class MethodBody
        {
            /// <summary>
            /// Indexed by instruction position, not by IL byte offset; a branch operand holds such
            /// a position.
            /// </summary>
            internal Frame[] Frames;
            /// <summary>
            /// Indexed by each local's LocalIndex.
            /// </summary>
            internal SlotDescriptor[] LocalSlots;

            /// <summary>
            /// Every instruction of System.Reflection.Emit.OpCodes by its value: how its operand
            /// is laid out, and its OpCode. The reserved prefixes have none and are left out.
            /// </summary>
            private static readonly Dictionary<short, (OperandType operandType, OpCode opCode)> Instructions = ReadInstructions();

            /// <summary>
            /// Enum.TryParse is case-sensitive here, so only OpCodes fields whose names match an
            /// OpCode member, such as Ldarg_0, enter the table. Keys are OpCode.Value, under which
            /// a two-byte code is a negative short.
            /// </summary>
            private static Dictionary<short, (OperandType, OpCode)> ReadInstructions()
            {
                var instructions = new Dictionary<short, (OperandType, OpCode)>();
                foreach (FieldInfo field in typeof(OpCodes).GetFields(BindingFlags.Public | BindingFlags.Static))
                {
                    System.Reflection.Emit.OpCode code = (System.Reflection.Emit.OpCode)field.GetValue(null);
                    if (Enum.TryParse(field.Name, out OpCode opCode))
                    {
                        // Indexer assignment, so a later field with the same value replaces the
                        // earlier entry instead of throwing.
                        instructions[code.Value] = (code.OperandType, opCode);
                    }
                }
                return instructions;
            }

            internal MethodBody(MethodBase method)
            {
                // The generic arguments of the declaring type and of the method go to
                // ResolveMember, so tokens that name type parameters resolve to the concrete
                // types.
                System.Reflection.MethodBody body = method.GetMethodBody();
                byte[] il = body.GetILAsByteArray();
                Type[] typeArguments = method.DeclaringType.IsGenericType ? method.DeclaringType.GetGenericArguments() : null;
                Type[] methodArguments = method.IsGenericMethod ? method.GetGenericArguments() : null;
                // frames and offsets grow in step, so offsets[i] is the byte offset of frames[i];
                // branches holds the frames whose operands still need rewriting.
                List<Frame> frames = new List<Frame>();
                List<Frame> branches = new List<Frame>();
                List<int> offsets = new List<int>();
                int at = 0;
                while (at < il.Length)
                {
                    offsets.Add(at);
                    // 0xFE starts a two-byte opcode. The second byte is or-ed under 0xFE00 and the
                    // int is narrowed to short, matching the key; e.g. FE 01 gives 0xFE01, stored
                    // as -511.
                    short value = il[at] == 0xFE ? (short)(0xFE00 | il[at + 1]) : il[at];
                    at += il[at] == 0xFE ? 2 : 1;
                    // An opcode value missing from the table throws KeyNotFoundException here.
                    var instruction = Instructions[value];
                    Frame frame = new Frame { opCode = instruction.opCode };
                    // Layouts not listed, such as InlineNone, leave operand unset and consume no
                    // operand bytes.
                    switch (instruction.operandType)
                    {
                        case OperandType.ShortInlineBrTarget:
                            // The signed byte counts from the end of the instruction, and at + 1
                            // is that end. E.g. with the opcode at 10 and the byte 5, at is 11 and
                            // the target is 11 + 1 + 5 = 17.
                            frame.operand = at + 1 + (sbyte)il[at];
                            branches.Add(frame);
                            at += 1;
                            break;
                        case OperandType.InlineBrTarget:
                            // Same rule with a four-byte offset, counted from the end of those
                            // four bytes.
                            frame.operand = at + 4 + BitConverter.ToInt32(il, at);
                            branches.Add(frame);
                            at += 4;
                            break;
                        case OperandType.ShortInlineI:
                            // Sign-extended, so ldc.i4.s with byte 0xFF pushes -1.
                            frame.operand = (int)(sbyte)il[at];
                            at += 1;
                            break;
                        case OperandType.ShortInlineVar:
                            // Read unsigned, so a short local or argument index ranges from 0 to
                            // 255.
                            frame.operand = (int)il[at];
                            at += 1;
                            break;
                        case OperandType.InlineVar:
                            frame.operand = (int)BitConverter.ToUInt16(il, at);
                            at += 2;
                            break;
                        case OperandType.InlineI:
                        case OperandType.InlineSig:
                            // InlineSig keeps the raw four-byte token; only string and member
                            // tokens are resolved.
                            frame.operand = BitConverter.ToInt32(il, at);
                            at += 4;
                            break;
                        case OperandType.InlineI8:
                            frame.operand = BitConverter.ToInt64(il, at);
                            at += 8;
                            break;
                        case OperandType.ShortInlineR:
                            frame.operand = BitConverter.ToSingle(il, at);
                            at += 4;
                            break;
                        case OperandType.InlineR:
                            frame.operand = BitConverter.ToDouble(il, at);
                            at += 8;
                            break;
                        case OperandType.InlineString:
                            // The operand becomes the string itself rather than its token.
                            frame.operand = method.Module.ResolveString(BitConverter.ToInt32(il, at));
                            at += 4;
                            break;
                        case OperandType.InlineField:
                        case OperandType.InlineMethod:
                        case OperandType.InlineType:
                        case OperandType.InlineTok:
                            // Field, method, type and ldtoken tokens all resolve to a MemberInfo,
                            // closed over the generic arguments gathered above.
                            frame.operand = method.Module.ResolveMember(BitConverter.ToInt32(il, at), typeArguments, methodArguments);
                            at += 4;
                            break;
                        case OperandType.InlineSwitch:
                            // The jump table is stepped over; switch is not run.
                            at += 4 + 4 * BitConverter.ToInt32(il, at);
                            break;
                    }
                    frames.Add(frame);
                }
                // A branch target is read as an offset into the IL and kept as a frame index.
                foreach (Frame branch in branches)
                {
                    // This runs after the walk because a forward branch's target offset is
                    // recorded only when that instruction is reached; e.g. a target of 17 becomes
                    // the position of 17 in offsets.
                    branch.operand = offsets.IndexOf((int)branch.operand);
                }
                Frames = frames.ToArray();
                // Sized by the local count and filled by LocalIndex, so slot order follows the
                // locals' indexes whatever order they are enumerated in.
                LocalSlots = new SlotDescriptor[body.LocalVariables.Count];
                foreach (LocalVariableInfo local in body.LocalVariables)
                {
                    LocalSlots[local.LocalIndex] = new SlotDescriptor(local);
                }
            }
        }
    }
}
