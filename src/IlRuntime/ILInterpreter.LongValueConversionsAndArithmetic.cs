/*
 * Gives the interpreter's 64-bit stack operand its conversions to narrower integers, floats,
 * native pointers and enums, plus its arithmetic and bitwise operations. Conversions read the
 * stored value through a typed accessor of Bits and wrap the result in a new IntValue, LongValue,
 * FloatValue or NativePointerValue tagged with the target StackType. "As" methods read the signed
 * Int64Value view and "To" methods read the unsigned UInt64Value view. Binary operations unwrap a
 * container operand, accept only a 64-bit partner and return a new LongValue. Any other partner,
 * including a 32-bit IntValue, raises InvalidStackException.
 */
using System;

namespace IlRuntime {
		internal partial class ILInterpreter {
		private partial class LongValue : ILInterpreter.StackOperand {

		/// <summary>
		/// Picks the Bits accessor that matches the enum's underlying type, so Enum.ToObject gets a
		/// value of the exact width. Otherwise the enum would be built from a differently sized
		/// integer. A char-backed enum gets the low 16 bits of Int32Value as a ushort. Any
		/// underlying type not listed falls through to Int64Value.
		/// </summary>
		internal object ToEnum(Type type) {
			Type underlyingType = Enum.GetUnderlyingType(type);
			if (underlyingType == typeof(int)) {
				return Enum.ToObject(type, Bits.Int32Value);
			}

			if (underlyingType == typeof(uint)) {
				return Enum.ToObject(type, Bits.UInt32Value);
			}

			if (underlyingType == typeof(short)) {
				return Enum.ToObject(type, Bits.Int16Value);
			}

			if (underlyingType == typeof(ushort)) {
				return Enum.ToObject(type, Bits.UInt16Value);
			}

			if (underlyingType == typeof(byte)) {
				return Enum.ToObject(type, Bits.ByteValue);
			}

			if (underlyingType == typeof(sbyte)) {
				return Enum.ToObject(type, Bits.SByteValue);
			}

			if (underlyingType == typeof(long)) {
				return Enum.ToObject(type, Bits.Int64Value);
			}

			if (underlyingType == typeof(ulong)) {
				return Enum.ToObject(type, Bits.UInt64Value);
			}

			if (underlyingType == typeof(char)) {
				return Enum.ToObject(type, (ushort)Bits.Int32Value);
			}

			return Enum.ToObject(type, Bits.Int64Value);
		}


		/// <summary>
		/// Normalizes to 0 or 1 rather than keeping the raw value. For example, 42 gives 1 and 0
		/// gives 0.
		/// </summary>
		public override ILInterpreter.IntValue AsBoolean() {
			return new ILInterpreter.IntValue(IsZero() ? 0 : 1);
		}

		internal override bool IsTrue() {
			return IsNonZero();
		}

		/// <summary>
		/// Reads SByteValue and tags the result with StackType.Boolean rather than a char type.
		/// </summary>
		public ILInterpreter.IntValue AsChar() {
			return new ILInterpreter.IntValue((int)Bits.SByteValue, ILInterpreter.StackType.Boolean);
		}

		/// <summary>
		/// The cast from sbyte to int sign-extends, so an SByteValue of -1 stays -1 in the 32-bit
		/// result.
		/// </summary>
		public override ILInterpreter.IntValue AsSByte() {
			return new ILInterpreter.IntValue((int)Bits.SByteValue, ILInterpreter.StackType.SByte);
		}

		/// <summary>
		/// The cast from byte to uint zero-extends, so a ByteValue of 255 stays 255 and never
		/// becomes negative.
		/// </summary>
		public override ILInterpreter.IntValue AsByte() {
			return new ILInterpreter.IntValue((uint)Bits.ByteValue, ILInterpreter.StackType.Byte);
		}

		public override ILInterpreter.IntValue AsInt16() {
			return new ILInterpreter.IntValue((int)Bits.Int16Value, ILInterpreter.StackType.Int16);
		}

		public override ILInterpreter.IntValue AsUInt16() {
			return new ILInterpreter.IntValue((uint)Bits.UInt16Value, ILInterpreter.StackType.UInt16);
		}

		public override ILInterpreter.IntValue AsInt32() {
			return new ILInterpreter.IntValue(Bits.Int32Value, ILInterpreter.StackType.Int32);
		}

		public override ILInterpreter.IntValue AsUInt32() {
			return new ILInterpreter.IntValue(Bits.UInt32Value, ILInterpreter.StackType.UInt32);
		}

		public override ILInterpreter.LongValue AsInt64() {
			return new ILInterpreter.LongValue(Bits.Int64Value, ILInterpreter.StackType.Int64);
		}

		public override ILInterpreter.LongValue AsUInt64() {
			return new ILInterpreter.LongValue(Bits.UInt64Value, ILInterpreter.StackType.UInt64);
		}

		/// <summary>
		/// The unchecked "To" conversions reuse the matching "As" conversions. Without overflow
		/// checks, the signed and unsigned readings give the same result here.
		/// </summary>
		public override ILInterpreter.IntValue ToSByte() {
			return AsSByte();
		}

		public override ILInterpreter.IntValue ToInt16() {
			return AsInt16();
		}

		public override ILInterpreter.IntValue ToInt32() {
			return AsInt32();
		}

		public override ILInterpreter.LongValue ToInt64() {
			return AsInt64();
		}

		public override ILInterpreter.IntValue ToByte() {
			return AsByte();
		}

		public override ILInterpreter.IntValue ToUInt16() {
			return AsUInt16();
		}

		public override ILInterpreter.IntValue ToUInt32() {
			return AsUInt32();
		}

		public override ILInterpreter.LongValue ToUInt64() {
			return AsUInt64();
		}

		/// <summary>
		/// Checked conversions throw OverflowException when the value falls outside the target
		/// range. This one treats the stored value as signed, so -1 passes and 200 throws.
		/// </summary>
		public override ILInterpreter.IntValue AsSByteChecked() {
			return new ILInterpreter.IntValue((int)checked((sbyte)Bits.Int64Value), ILInterpreter.StackType.SByte);
		}

		/// <summary>
		/// The unsigned counterpart of AsSByteChecked reads UInt64Value. A value of 127 passes and
		/// 128 throws.
		/// </summary>
		public override ILInterpreter.IntValue ToSByteChecked() {
			return new ILInterpreter.IntValue((int)checked((sbyte)Bits.UInt64Value), ILInterpreter.StackType.SByte);
		}

		public override ILInterpreter.IntValue AsInt16Checked() {
			return new ILInterpreter.IntValue((int)checked((short)Bits.Int64Value), ILInterpreter.StackType.Int16);
		}

		public override ILInterpreter.IntValue ToInt16Checked() {
			return new ILInterpreter.IntValue((int)checked((short)Bits.UInt64Value), ILInterpreter.StackType.Int16);
		}

		public override ILInterpreter.IntValue AsInt32Checked() {
			return new ILInterpreter.IntValue(checked((int)Bits.Int64Value), ILInterpreter.StackType.Int32);
		}

		public override ILInterpreter.IntValue ToInt32Checked() {
			return new ILInterpreter.IntValue(checked((int)Bits.UInt64Value), ILInterpreter.StackType.Int32);
		}

		/// <summary>
		/// Needs no checked cast, because the signed 64-bit view already fits Int64.
		/// </summary>
		public override ILInterpreter.LongValue AsInt64Checked() {
			return new ILInterpreter.LongValue(Bits.Int64Value, ILInterpreter.StackType.Int64);
		}

		/// <summary>
		/// Throws when UInt64Value exceeds long.MaxValue.
		/// </summary>
		public override ILInterpreter.LongValue ToInt64Checked() {
			return new ILInterpreter.LongValue(checked((long)Bits.UInt64Value), ILInterpreter.StackType.Int64);
		}

		public override ILInterpreter.IntValue AsByteChecked() {
			return new ILInterpreter.IntValue((int)checked((byte)Bits.Int64Value), ILInterpreter.StackType.Byte);
		}

		public override ILInterpreter.IntValue ToByteChecked() {
			return new ILInterpreter.IntValue((int)checked((byte)Bits.UInt64Value), ILInterpreter.StackType.Byte);
		}

		/// <summary>
		/// Treats the value as signed: 40000 passes as an unsigned 16-bit value, while -1 throws.
		/// </summary>
		public override ILInterpreter.IntValue AsUInt16Checked() {
			return new ILInterpreter.IntValue((int)checked((ushort)Bits.Int64Value), ILInterpreter.StackType.UInt16);
		}

		public override ILInterpreter.IntValue ToUInt16Checked() {
			return new ILInterpreter.IntValue((int)checked((ushort)Bits.UInt64Value), ILInterpreter.StackType.UInt16);
		}

		public override ILInterpreter.IntValue AsUInt32Checked() {
			return new ILInterpreter.IntValue(checked((uint)Bits.Int64Value), ILInterpreter.StackType.UInt32);
		}

		public override ILInterpreter.IntValue ToUInt32Checked() {
			return new ILInterpreter.IntValue(checked((uint)Bits.UInt64Value), ILInterpreter.StackType.UInt32);
		}

		public override ILInterpreter.LongValue AsUInt64Checked() {
			// Throws for any negative Int64Value, since the checked cast to ulong rejects it.
			return new ILInterpreter.LongValue(checked((ulong)Bits.Int64Value), ILInterpreter.StackType.UInt64);
		}

		public override ILInterpreter.LongValue ToUInt64Checked() {
			return new ILInterpreter.LongValue(Bits.UInt64Value, ILInterpreter.StackType.UInt64);
		}

		/// <summary>
		/// Converts from the signed view. Large magnitudes lose precision in float.
		/// </summary>
		public override ILInterpreter.FloatValue AsSingle() {
			return new ILInterpreter.FloatValue((float)Bits.Int64Value);
		}

		public override ILInterpreter.FloatValue AsDouble() {
			return new ILInterpreter.FloatValue((double)Bits.Int64Value);
		}

		/// <summary>
		/// The unsigned reading means a value that is negative in the signed view becomes a large
		/// positive double here.
		/// </summary>
		public override ILInterpreter.FloatValue ToDouble() {
			return new ILInterpreter.FloatValue((double)Bits.UInt64Value);
		}

		/// <summary>
		/// Picks the pointer width from IntPtr.Size. On a 4-byte platform only the 32-bit view is
		/// kept, and the (long) cast sign-extends it.
		/// </summary>
		public override ILInterpreter.NativePointerValue AsIntPtr() {
			if (IntPtr.Size == 8) {
				return new ILInterpreter.NativePointerValue(ToInt64().Bits.Int64Value);
			}

			return new ILInterpreter.NativePointerValue((long)ToInt32().Parts.Int32Value);
		}

		/// <summary>
		/// On a 4-byte platform the 32-bit unsigned view is zero-extended by the (ulong) cast.
		/// </summary>
		public override ILInterpreter.NativePointerValue AsUIntPtr() {
			if (IntPtr.Size == 8) {
				return new ILInterpreter.NativePointerValue(ToUInt64().Bits.UInt64Value);
			}

			return new ILInterpreter.NativePointerValue((ulong)ToUInt32().Parts.UInt32Value);
		}

		/// <summary>
		/// On a 4-byte platform AsInt32Checked throws OverflowException for values outside the int
		/// range, such as 3,000,000,000.
		/// </summary>
		public override ILInterpreter.NativePointerValue AsIntPtrChecked() {
			if (IntPtr.Size == 8) {
				return new ILInterpreter.NativePointerValue(AsInt64Checked().Bits.Int64Value);
			}

			return new ILInterpreter.NativePointerValue((long)AsInt32Checked().Parts.Int32Value);
		}

		public override ILInterpreter.NativePointerValue AsUIntPtrChecked() {
			if (IntPtr.Size == 8) {
				return new ILInterpreter.NativePointerValue(AsUInt64Checked().Bits.UInt64Value);
			}

			return new ILInterpreter.NativePointerValue((ulong)AsUInt32Checked().Parts.UInt32Value);
		}

		/// <summary>
		/// Uses the unsigned view, so on an 8-byte platform it throws once UInt64Value exceeds
		/// long.MaxValue.
		/// </summary>
		public override ILInterpreter.NativePointerValue ToIntPtrChecked() {
			if (IntPtr.Size == 8) {
				return new ILInterpreter.NativePointerValue(ToInt64Checked().Bits.Int64Value);
			}

			return new ILInterpreter.NativePointerValue((long)ToInt32Checked().Parts.Int32Value);
		}

		/// <summary>
		/// On an 8-byte platform every ulong fits, so no check is needed. On a 4-byte platform the
		/// checked uint cast throws, for example at 4,294,967,296.
		/// </summary>
		public override ILInterpreter.NativePointerValue ToUIntPtrChecked() {
			if (IntPtr.Size == 8) {
				return new ILInterpreter.NativePointerValue(Bits.UInt64Value);
			}

			return new ILInterpreter.NativePointerValue((ulong)checked((uint)Bits.UInt64Value));
		}

		/// <summary>
		/// Negates the signed view, and the result is a new operand.
		/// </summary>
		public override StackValue Negate() {
			return new LongValue(-Bits.Int64Value);
		}

		/// <summary>
		/// A container is unwrapped first so the reference test and the cast look at the inner
		/// value. The cast throws InvalidCastException if a passes IsInt64 but is not a
		/// LongValue. Any other operand throws InvalidStackException.
		/// </summary>
		public override StackValue Add(StackValue other) {
			if (other.IsContainer()) {
				other = other.Unwrap();
			}

			if (other.IsInt64()) {
				return new LongValue(Bits.Int64Value + ((LongValue)other).Bits.Int64Value);
			}

			throw new InvalidStackException();
		}

		/// <summary>
		/// Throws OverflowException when the signed sum leaves the long range, for example
		/// long.MaxValue + 1.
		/// </summary>
		public override StackValue AddChecked(StackValue other) {
			if (other.IsContainer()) {
				other = other.Unwrap();
			}

			if (other.IsInt64()) {
				return new LongValue(checked(Bits.Int64Value + ((LongValue)other).Bits.Int64Value));
			}

			throw new InvalidStackException();
		}

		/// <summary>
		/// Adds the unsigned views in a checked block, so it throws when the sum exceeds
		/// ulong.MaxValue.
		/// </summary>
		public override StackValue AddCheckedUnsigned(StackValue other) {
			if (other.IsContainer()) {
				other = other.Unwrap();
			}

			if (other.IsInt64()) {
				return new LongValue(checked(Bits.UInt64Value + ((LongValue)other).Bits.UInt64Value));
			}

			throw new InvalidStackException();
		}

		public override StackValue Subtract(StackValue other) {
			if (other.IsContainer()) {
				other = other.Unwrap();
			}

			if (other.IsInt64()) {
				return new LongValue(Bits.Int64Value - ((LongValue)other).Bits.Int64Value);
			}

			throw new InvalidStackException();
		}

		public override StackValue SubtractChecked(StackValue other) {
			if (other.IsContainer()) {
				other = other.Unwrap();
			}

			if (other.IsInt64()) {
				return new LongValue(checked(Bits.Int64Value - ((LongValue)other).Bits.Int64Value));
			}

			throw new InvalidStackException();
		}

		/// <summary>
		/// Throws when the unsigned result would go below zero, for example 3 - 5.
		/// </summary>
		public override StackValue SubtractCheckedUnsigned(StackValue other) {
			if (other.IsContainer()) {
				other = other.Unwrap();
			}

			if (other.IsInt64()) {
				return new LongValue(checked(Bits.UInt64Value - ((LongValue)other).Bits.UInt64Value));
			}

			throw new InvalidStackException();
		}

		public override StackValue Multiply(StackValue other) {
			if (other.IsContainer()) {
				other = other.Unwrap();
			}

			if (other.IsInt64()) {
				return new LongValue(Bits.Int64Value * ((LongValue)other).Bits.Int64Value);
			}

			throw new InvalidStackException();
		}

		public override StackValue MultiplyChecked(StackValue other) {
			if (other.IsContainer()) {
				other = other.Unwrap();
			}

			if (other.IsInt64()) {
				return new LongValue(checked(Bits.Int64Value * ((LongValue)other).Bits.Int64Value));
			}

			throw new InvalidStackException();
		}

		/// <summary>
		/// Throws when the unsigned product exceeds ulong.MaxValue, for example 2^32 * 2^32.
		/// </summary>
		public override StackValue MultiplyCheckedUnsigned(StackValue other) {
			if (other.IsContainer()) {
				other = other.Unwrap();
			}

			if (other.IsInt64()) {
				return new LongValue(checked(Bits.UInt64Value * ((LongValue)other).Bits.UInt64Value));
			}

			throw new InvalidStackException();
		}

		/// <summary>
		/// Signed long division truncates toward zero, so -7 / 2 gives -3. A zero divisor throws
		/// DivideByZeroException.
		/// </summary>
		public override StackValue Divide(StackValue other) {
			if (other.IsContainer()) {
				other = other.Unwrap();
			}

			if (other.IsInt64()) {
				return new LongValue(Bits.Int64Value / ((LongValue)other).Bits.Int64Value);
			}

			throw new InvalidStackException();
		}

		/// <summary>
		/// Unsigned division on the UInt64Value views, so the same bits can give a different
		/// quotient than Divide. A zero divisor throws DivideByZeroException.
		/// </summary>
		public override StackValue DivideUnsigned(StackValue other) {
			if (other.IsContainer()) {
				other = other.Unwrap();
			}

			if (other.IsInt64()) {
				return new LongValue(Bits.UInt64Value / ((LongValue)other).Bits.UInt64Value);
			}

			throw new InvalidStackException();
		}

		/// <summary>
		/// The result takes the sign of the dividend: -7 % 3 gives -1. A zero divisor throws
		/// DivideByZeroException.
		/// </summary>
		public override StackValue Remainder(StackValue other) {
			if (other.IsContainer()) {
				other = other.Unwrap();
			}

			if (other.IsInt64()) {
				return new LongValue(Bits.Int64Value % ((LongValue)other).Bits.Int64Value);
			}

			throw new InvalidStackException();
		}

		/// <summary>
		/// Uses the unsigned views, so operands that are negative in the signed view are treated as
		/// large positive numbers.
		/// </summary>
		public override StackValue RemainderUnsigned(StackValue other) {
			if (other.IsContainer()) {
				other = other.Unwrap();
			}

			if (other.IsInt64()) {
				return new LongValue(Bits.UInt64Value % ((LongValue)other).Bits.UInt64Value);
			}

			throw new InvalidStackException();
		}

		/// <summary>
		/// Bitwise operations give the same bits whether the signed or the unsigned view is used,
		/// so the signed view alone serves.
		/// </summary>
		public override StackValue And(StackValue other) {
			if (other.IsContainer()) {
				other = other.Unwrap();
			}

			if (other.IsInt64()) {
				return new LongValue(Bits.Int64Value & ((LongValue)other).Bits.Int64Value);
			}

			throw new InvalidStackException();
		}

		public override StackValue Or(StackValue other) {
			if (other.IsContainer()) {
				other = other.Unwrap();
			}

			if (other.IsInt64()) {
				return new LongValue(Bits.Int64Value | ((LongValue)other).Bits.Int64Value);
			}

			throw new InvalidStackException();
		}

		/// <summary>
		/// Flips all 64 bits: 0 becomes -1 and 5 becomes -6.
		/// </summary>
		public override StackValue Not() {
			return new LongValue(~Bits.Int64Value);
		}

		/// <summary>
		/// Like And and Or, this accepts only another 64-bit operand after unwrapping a container.
		/// </summary>
		public override StackValue Xor(StackValue other) {
			if (other.IsContainer()) {
				other = other.Unwrap();
			}

			if (other.IsInt64()) {
				return new LongValue(Bits.Int64Value ^ ((LongValue)other).Bits.Int64Value);
			}

			throw new InvalidStackException();
		}
	}

	}
}
