/*
 * Supplies the floating-point stack operand's native-pointer conversions, arithmetic and
 * comparisons, plus the reference holders that read and write through to a local slot, an array
 * element or a field. Every binary operation on a float first unwraps a container operand, so a
 * reference to a stored float behaves like the float itself. Any non-float right operand raises
 * InvalidStackException, as do the bitwise and shift operations. Holders keep no value of their
 * own: each read re-fetches from the executor's locals, the array or the field, and each write
 * goes straight back there.
 */
using System;
using System.Reflection;

namespace IlRuntime {
	internal partial class ILInterpreter {
		private partial class FloatValue : StackOperand {
			/// <summary>
			/// Picks the conversion width from the process pointer size: 64-bit processes convert
			/// straight to 64 bits, while 32-bit processes convert to 32 bits and then widen, so
			/// the range check is done at the narrower width.
			/// </summary>
			public override NativePointerValue AsUIntPtrChecked() {
				if (IntPtr.Size == 8) {
					return new NativePointerValue(AsUInt64Checked().Bits.UInt64Value);
				}
				return new NativePointerValue((ulong)AsUInt32Checked().Parts.UInt32Value);
			}
			public override NativePointerValue AsIntPtrChecked() {
				if (IntPtr.Size == 8) {
					return new NativePointerValue(ToInt64Checked().Bits.Int64Value);
				}
				return new NativePointerValue((long)ToInt32Checked().Parts.Int32Value);
			}
			public override NativePointerValue ToUIntPtrChecked() {
				if (IntPtr.Size == 8) {
					return new NativePointerValue(ToUInt64Checked().Bits.UInt64Value);
				}
				return new NativePointerValue((ulong)ToUInt32Checked().Parts.UInt32Value);
			}
			public override StackValue Negate() {
				// A Float32 operand is rounded back through float so that negation keeps single
				// precision instead of producing a wider result.
				if (TypeTag == StackType.Float32) {
					return new FloatValue((float)(-Value));
				}
				return new FloatValue(-Value);
			}
			public override StackValue Add(StackValue other) {
				if (other.IsContainer()) {
					other = other.Unwrap();
				}
				if (other.IsFloat()) {
					return new FloatValue(Value + ((FloatValue)other).Value);
				}
				throw new InvalidStackException();
			}
			/// <summary>
			/// The checked and unsigned variants compute exactly what the plain operation does,
			/// because overflow checks and signedness do not apply to floating-point values.
			/// </summary>
			public override StackValue AddChecked(StackValue other) {
				if (other.IsContainer()) {
					other = other.Unwrap();
				}
				if (other.IsFloat()) {
					return new FloatValue(Value + ((FloatValue)other).Value);
				}
				throw new InvalidStackException();
			}
			public override StackValue AddCheckedUnsigned(StackValue other) {
				if (other.IsContainer()) {
					other = other.Unwrap();
				}
				if (other.IsFloat()) {
					return new FloatValue(Value + ((FloatValue)other).Value);
				}
				throw new InvalidStackException();
			}
			public override StackValue Subtract(StackValue other) {
				if (other.IsContainer()) {
					other = other.Unwrap();
				}
				if (other.IsFloat()) {
					return new FloatValue(Value - ((FloatValue)other).Value);
				}
				throw new InvalidStackException();
			}
			public override StackValue SubtractChecked(StackValue other) {
				if (other.IsContainer()) {
					other = other.Unwrap();
				}
				if (other.IsFloat()) {
					return new FloatValue(Value - ((FloatValue)other).Value);
				}
				throw new InvalidStackException();
			}
			public override StackValue SubtractCheckedUnsigned(StackValue other) {
				if (other.IsContainer()) {
					other = other.Unwrap();
				}
				if (other.IsFloat()) {
					return new FloatValue(Value - ((FloatValue)other).Value);
				}
				throw new InvalidStackException();
			}
			public override StackValue Multiply(StackValue other) {
				if (other.IsContainer()) {
					other = other.Unwrap();
				}
				// Both conditions test the same operand, so this accepts exactly the floats that
				// the other operations accept.
				if (other.IsFloat() && other.IsFloat()) {
					return new FloatValue(Value * ((FloatValue)other).Value);
				}
				throw new InvalidStackException();
			}
			public override StackValue MultiplyChecked(StackValue other) {
				if (other.IsContainer()) {
					other = other.Unwrap();
				}
				if (other.IsFloat()) {
					return new FloatValue(Value * ((FloatValue)other).Value);
				}
				throw new InvalidStackException();
			}
			public override StackValue MultiplyCheckedUnsigned(StackValue other) {
				if (other.IsContainer()) {
					other = other.Unwrap();
				}
				if (other.IsFloat()) {
					return new FloatValue(Value * ((FloatValue)other).Value);
				}
				throw new InvalidStackException();
			}
			public override StackValue Divide(StackValue other) {
				if (other.IsContainer()) {
					other = other.Unwrap();
				}
				if (other.IsFloat()) {
					return new FloatValue(Value / ((FloatValue)other).Value);
				}
				throw new InvalidStackException();
			}
			public override StackValue DivideUnsigned(StackValue other) {
				if (other.IsContainer()) {
					other = other.Unwrap();
				}
				if (other.IsFloat()) {
					return new FloatValue(Value / ((FloatValue)other).Value);
				}
				throw new InvalidStackException();
			}
			public override StackValue Remainder(StackValue other) {
				if (other.IsContainer()) {
					other = other.Unwrap();
				}
				if (other.IsFloat()) {
					return new FloatValue(Value % ((FloatValue)other).Value);
				}
				throw new InvalidStackException();
			}
			public override StackValue RemainderUnsigned(StackValue other) {
				if (other.IsContainer()) {
					other = other.Unwrap();
				}
				if (other.IsFloat()) {
					return new FloatValue(Value % ((FloatValue)other).Value);
				}
				throw new InvalidStackException();
			}
			public override StackValue And(StackValue other) {
				throw new InvalidStackException();
			}
			public override StackValue Or(StackValue other) {
				throw new InvalidStackException();
			}
			public override StackValue Not() {
				throw new InvalidStackException();
			}
			public override StackValue Xor(StackValue other) {
				throw new InvalidStackException();
			}
			public override StackValue ShiftLeft(StackValue other) {
				throw new InvalidStackException();
			}
			public override StackValue ShiftRight(StackValue other) {
				throw new InvalidStackException();
			}
			public override StackValue ShiftRightUnsigned(StackValue other) {
				throw new InvalidStackException();
			}
			internal override StackValue Unwrap() {
				return this;
			}
			/// <summary>
			/// Object operands never compare equal to a float. A container gets to decide the
			/// comparison itself, and LocalReference and ArrayElementReference answer false for any
			/// non-container, so a float compared with such a reference is false. Anything else is
			/// unwrapped and must be a float.
			/// </summary>
			internal override bool IsEqual(StackValue other) {
				if (other.IsObject()) {
					return false;
				}
				if (other.IsContainer()) {
					return ((IValueHolder)other).IsEqual(this);
				}
				StackValue unwrapped = other.Unwrap();
				if (!unwrapped.IsFloat()) {
					return false;
				}
				return Value == ((FloatValue)unwrapped).Value;
			}
			internal override bool IsNotEqual(StackValue other) {
				// Object and non-float operands return false here just as they do in IsEqual, so
				// for those operands this is not the negation of IsEqual.
				if (other.IsObject()) {
					return false;
				}
				if (other.IsContainer()) {
					return ((IValueHolder)other).IsNotEqual(this);
				}
				StackValue unwrapped = other.Unwrap();
				if (!unwrapped.IsFloat()) {
					return false;
				}
				return !(Value == ((FloatValue)unwrapped).Value);
			}
			public override bool IsGreaterOrEqual(StackValue other) {
				if (other.IsContainer()) {
					other = other.Unwrap();
				}
				if (other.IsFloat()) {
					return Value >= ((FloatValue)other).Value;
				}
				throw new InvalidStackException();
			}
			/// <summary>
			/// The unsigned comparisons are written as the negated opposite test so that unordered
			/// operands count as true. Example: with Value NaN and other 1.0, IsGreaterOrEqual
			/// gives false because NaN &gt;= 1.0 is false, while this method gives true because NaN
			/// &lt; 1.0 is false.
			/// </summary>
			public override bool IsGreaterOrEqualUnsigned(StackValue other) {
				if (other.IsContainer()) {
					other = other.Unwrap();
				}
				if (other.IsFloat()) {
					return !(Value < ((FloatValue)other).Value);
				}
				throw new InvalidStackException();
			}
			public override bool IsGreaterThan(StackValue other) {
				if (other.IsContainer()) {
					other = other.Unwrap();
				}
				if (other.IsFloat()) {
					return Value > ((FloatValue)other).Value;
				}
				throw new InvalidStackException();
			}
			public override bool IsGreaterThanUnsigned(StackValue other) {
				if (other.IsContainer()) {
					other = other.Unwrap();
				}
				if (other.IsFloat()) {
					return !(Value <= ((FloatValue)other).Value);
				}
				throw new InvalidStackException();
			}
			public override bool IsLessOrEqual(StackValue other) {
				if (other.IsContainer()) {
					other = other.Unwrap();
				}
				if (other.IsFloat()) {
					return Value <= ((FloatValue)other).Value;
				}
				throw new InvalidStackException();
			}
			public override bool IsLessOrEqualUnsigned(StackValue other) {
				if (other.IsContainer()) {
					other = other.Unwrap();
				}
				if (other.IsFloat()) {
					return !(Value > ((FloatValue)other).Value);
				}
				throw new InvalidStackException();
			}
			public override bool IsLessThan(StackValue other) {
				if (other.IsContainer()) {
					other = other.Unwrap();
				}
				if (other.IsFloat()) {
					return Value < ((FloatValue)other).Value;
				}
				throw new InvalidStackException();
			}
			public override bool IsLessThanUnsigned(StackValue other) {
				if (other.IsContainer()) {
					other = other.Unwrap();
				}
				if (other.IsFloat()) {
					return !(Value >= ((FloatValue)other).Value);
				}
				throw new InvalidStackException();
			}
		}
		/// <summary>
		/// General interpreter failure that carries only a message.
		/// </summary>
		private class InterpreterException : System.Exception {
			public InterpreterException(string message)
				: base(message) {
			}
		}
		/// <summary>
		/// Thrown in this file whenever an operation gets an operand of the wrong stack type, or an
		/// operation that floats do not support.
		/// </summary>
		private class InvalidStackException : System.Exception {
			public InvalidStackException()
				: base() {
			}
			public InvalidStackException(string message)
				: base(message) {
			}
		}
		internal class Frame {
			/// <summary>
			/// Defaults to Nop, so a Frame whose opcode has not been set reads as a no-op.
			/// </summary>
			internal OpCode opCode = OpCode.Nop;
			internal object operand;
			/// <summary>
			/// Shows the opcode, then "H" and the operand when one is set; with no operand only the
			/// opcode is shown.
			/// </summary>
			public override string ToString() {
				if (operand != null) {
					return opCode.ToString() + "H" + operand.ToString();
				}
				return opCode.ToString();
			}
		}
		/// <summary>
		/// Base for operands that stand for a storage location. Reporting true from IsContainer is
		/// what makes the float operators above unwrap these operands before type-checking them.
		/// </summary>
		internal abstract class IValueHolder : StackValue {
			internal override bool IsContainer() {
				return true;
			}
			internal override bool IsAddress() {
				return true;
			}
			internal abstract IntPtr GetAddress();
			internal abstract void StoreValue(StackValue value);
		}
		/// <summary>
		/// Refers to one local slot of a specific executor. Identity is the pair of slot and owner,
		/// so two executors running the same method never alias each other's locals.
		/// </summary>
		internal class LocalReference : IValueHolder {
			private InstructionExecutor owner;
			internal int slot;
			public LocalReference(int index, InstructionExecutor executor) {
				owner = executor;
				slot = index;
				Kind = HandleKind.Reference;
			}
			/// <summary>
			/// Assigning another LocalReference rebinds this reference to that slot rather than
			/// copying a value. Any other value is stored into the current slot. If the value is
			/// itself a holder and the slot's flags share any bit with the mask 226, the holder's
			/// current value is stored instead of the holder.
			/// </summary>
			internal override void Attach(StackValue other) {
				if (other is LocalReference) {
					owner = ((LocalReference)other).owner;
					slot = ((LocalReference)other).slot;
				}
				else {
					SlotDescriptor descriptor = owner.MethodBody.LocalSlots[slot];
					if (other is IValueHolder && (descriptor.Flags & 226) > 0) {
						StackValue unwrapped = ((IValueHolder)other).Unwrap();
						StoreValue(unwrapped);
					}
					else {
						StoreValue(other);
					}
				}
			}
			internal override void Assign(StackValue other) {
				StoreValue(other);
			}
			internal override IntPtr GetAddress() {
				throw new System.NotSupportedException();
			}
			internal override void StoreValue(StackValue value) {
				// Overwrites the slot in place, so every reference to the same slot sees the new
				// value.
				owner.Locals[slot] = value;
			}
			internal override object GetValue(Type type) {
				// An empty slot yields null without attempting any conversion for the requested
				// type.
				return ((owner.Locals[slot] == null)
					? null
					: Unwrap().GetValue(type));
			}
			internal override StackValue Unwrap() {
				// An empty slot is presented as a null object reference, so callers always get a
				// stack value back. A slot that holds another holder is followed through that
				// holder's own Unwrap.
				return ((owner.Locals[slot] == null)
					? new ObjectReference(null)
					: owner.Locals[slot].Unwrap());
			}
			internal override bool IsInteger() {
				return Unwrap().IsInteger();
			}
			internal override bool IsEqual(StackValue other) {
				if (other.IsContainer()) {
					if (other is LocalReference) {
						// Equality means the same slot of the same executor, not equal contents:
						// two references to different slots holding the same number are unequal.
						return ((LocalReference)other).slot == slot && ((LocalReference)other).owner == owner;
					}
					return false;
				}
				return false;
			}
			internal override bool IsNotEqual(StackValue other) {
				if (other.IsContainer()) {
					if (other is LocalReference) {
						return ((LocalReference)other).slot != slot || ((LocalReference)other).owner != owner;
					}
					return true;
				}
				return true;
			}
			internal override bool IsTrue() {
				return Unwrap().IsTrue();
			}
		}
		/// <summary>
		/// Refers to one element of a CLR array by position. It holds the array itself, so writes
		/// are visible to anyone else holding that array.
		/// </summary>
		internal class ArrayElementReference : IValueHolder {
			private Array array;
			internal int index;
			public ArrayElementReference(int position, Array values) {
				array = values;
				index = position;
				Kind = HandleKind.Reference;
			}
			internal override IntPtr GetAddress() {
				throw new System.NotSupportedException();
			}
			/// <summary>
			/// Assigning another element reference retargets this one to that array and index; any
			/// other value is written into the element.
			/// </summary>
			internal override void Attach(StackValue other) {
				if (other is ArrayElementReference) {
					array = ((ArrayElementReference)other).array;
					index = ((ArrayElementReference)other).index;
				}
				else {
					StoreValue(other);
				}
			}
			internal override void Assign(StackValue other) {
				StoreValue(other);
			}
			internal override void StoreValue(StackValue value) {
				// The stack value is turned into a plain object before Array.SetValue stores it.
				// An index outside the array makes SetValue throw IndexOutOfRangeException.
				array.SetValue(value.GetValue(null), index);
			}
			internal override object GetValue(Type type) {
				return Unwrap().GetValue(type);
			}
			internal override StackValue Unwrap() {
				// Reads the element on every call and wraps it according to the array's declared
				// element type, so later changes to the element are always seen.
				return FromObject(array.GetType().GetElementType(), array.GetValue(index));
			}
			internal override bool IsInteger() {
				return Unwrap().IsInteger();
			}
			internal override bool IsEqual(StackValue other) {
				if (other.IsContainer()) {
					if (other is ArrayElementReference) {
						ArrayElementReference reference = (ArrayElementReference)other;
						// The index is compared before the array, and the array comparison is by
						// identity: equal elements in two distinct arrays are still different
						// references.
						if (reference.index != index) {
							return false;
						}
						if (reference.array != array) {
							return false;
						}
						return true;
					}
					return false;
				}
				return false;
			}
			internal override bool IsNotEqual(StackValue other) {
				if (other.IsContainer()) {
					if (other is ArrayElementReference) {
						ArrayElementReference reference = (ArrayElementReference)other;
						if (reference.index != index) {
							return true;
						}
						if (reference.array != array) {
							return true;
						}
						return false;
					}
					return true;
				}
				return true;
			}
			internal override bool IsTrue() {
				return Unwrap().IsTrue();
			}
		}
		internal partial class FieldReference : IValueHolder {
			internal System.Reflection.FieldInfo field;
			internal object target;
			public FieldReference(System.Reflection.FieldInfo fieldInfo, object instance) {
				field = fieldInfo;
				target = instance;
				Kind = HandleKind.Reference;
			}
			internal override IntPtr GetAddress() {
				throw new System.NotSupportedException();
			}
			internal override void StoreValue(StackValue value) {
				// When the target is itself a stack value, its object form is passed to
				// FieldInfo.SetValue rather than the wrapper. The stored value is likewise passed
				// as its object form.
				if (target != null && target is StackValue) {
					field.SetValue(((StackValue)target).GetValue(null), value.GetValue(null));
				}
				else {
					field.SetValue(target, value.GetValue(null));
				}
			}
		}
	}
}
