/*
 * IntValue is a stack operand that holds a 32-bit integer and a type tag, and it converts itself
 * into boxed CLR values, other integer widths, floats and native-int pointer values, and runs
 * integer arithmetic. Values are read through Parts as a signed or unsigned view of the requested
 * width. Conversions named As read the signed view and checked conversions named To read the
 * unsigned view. Each arithmetic method unwraps a container operand, computes int32 pairs itself,
 * hands native-int operands to NativePointerValue, and throws InvalidStackException for anything
 * else.
 */
using System;

namespace IlRuntime
{
	internal partial class ILInterpreter
	{
		private partial class IntValue : ILInterpreter.StackOperand
		{
			internal override object GetValue(Type type)
			{
				// A by-ref target is treated as its element type, so a ref int parameter still
				// receives a boxed int.
				if (type != null && type.IsByRef)
				{
					type = type.GetElementType();
				}
				// With no usable target type, the TypeTag alone decides which box to produce;
				// unknown tags fall back to a boxed int.
				if (type == null || type == typeof(object))
				{
					switch (this.TypeTag)
					{
					case ILInterpreter.StackType.Int32:
						return this.Parts.Int32Value;
					case ILInterpreter.StackType.UInt32:
						return this.Parts.UInt32Value;
					case ILInterpreter.StackType.Boolean:
						// A Boolean-tagged value boxes as true for any non-zero value, not only 1.
						return this.IsNonZero();
					case ILInterpreter.StackType.SByte:
						return this.Parts.SByteValue;
					case ILInterpreter.StackType.Int16:
						return this.Parts.Int16Value;
					case ILInterpreter.StackType.Byte:
						return this.Parts.ByteValue;
					case ILInterpreter.StackType.UInt16:
						return this.Parts.UInt16Value;
					case ILInterpreter.StackType.Char:
						return (char)this.Parts.Int32Value;
					case ILInterpreter.StackType.Int64:
						// 64-bit tags widen from the 32-bit parts: signed widening keeps -1 as
						// -1L, while the unsigned path turns 4294967295 into 4294967295UL.
						return (long)this.Parts.Int32Value;
					case ILInterpreter.StackType.UInt64:
						return (ulong)this.Parts.UInt32Value;
					default:
						return this.Parts.Int32Value;
					}
				}
				// From here on the requested type, not the TypeTag, picks the view, so a
				// UInt32-tagged value asked for as int is reinterpreted as signed.
				if (type == typeof(int))
				{
					return this.Parts.Int32Value;
				}
				if (type == typeof(uint))
				{
					return this.Parts.UInt32Value;
				}
				if (type == typeof(short))
				{
					return this.Parts.Int16Value;
				}
				if (type == typeof(ushort))
				{
					return this.Parts.UInt16Value;
				}
				if (type == typeof(byte))
				{
					return this.Parts.ByteValue;
				}
				if (type == typeof(sbyte))
				{
					return this.Parts.SByteValue;
				}
				if (type == typeof(bool))
				{
					return !this.IsZero();
				}
				if (type == typeof(long))
				{
					return (long)this.Parts.Int32Value;
				}
				if (type == typeof(ulong))
				{
					return (ulong)this.Parts.UInt32Value;
				}
				if (type == typeof(char))
				{
					return (char)this.Parts.Int32Value;
				}
				// IntPtr is built from the signed view and UIntPtr from the unsigned view.
				if (type == typeof(IntPtr))
				{
					return new IntPtr(this.Parts.Int32Value);
				}
				if (type == typeof(UIntPtr))
				{
					return new UIntPtr(this.Parts.UInt32Value);
				}
				// Enums are boxed as the enum type itself; any other type, such as float or a
				// reference type, is rejected.
				if (type.IsEnum)
				{
					return this.ConvertToEnum(type);
				}
				throw new ILInterpreter.InvalidStackException();
			}

			/// <summary>
			/// Picks the view that matches the enum's underlying type, so Enum.ToObject receives a
			/// value of that exact width; 64-bit underlying types are widened (sign-extended for
			/// long, zero-extended for ulong) and unknown ones use the signed 32-bit view.
			/// </summary>
			internal object ConvertToEnum(Type type)
			{
				Type underlyingType = Enum.GetUnderlyingType(type);
				if (underlyingType == typeof(int))
				{
					return Enum.ToObject(type, this.Parts.Int32Value);
				}
				if (underlyingType == typeof(uint))
				{
					return Enum.ToObject(type, this.Parts.UInt32Value);
				}
				if (underlyingType == typeof(short))
				{
					return Enum.ToObject(type, this.Parts.Int16Value);
				}
				if (underlyingType == typeof(ushort))
				{
					return Enum.ToObject(type, this.Parts.UInt16Value);
				}
				if (underlyingType == typeof(byte))
				{
					return Enum.ToObject(type, this.Parts.ByteValue);
				}
				if (underlyingType == typeof(sbyte))
				{
					return Enum.ToObject(type, this.Parts.SByteValue);
				}
				if (underlyingType == typeof(long))
				{
					return Enum.ToObject(type, (long)this.Parts.Int32Value);
				}
				if (underlyingType == typeof(ulong))
				{
					return Enum.ToObject(type, (ulong)this.Parts.UInt32Value);
				}
				if (underlyingType == typeof(char))
				{
					// A char-backed enum is given its value as a ushort, keeping only the low 16
					// bits of the signed view.
					return Enum.ToObject(type, (ushort)this.Parts.Int32Value);
				}
				return Enum.ToObject(type, this.Parts.Int32Value);
			}

			public override ILInterpreter.IntValue AsBoolean()
			{
				// Collapses the value to a boolean: any non-zero value gives true and zero gives
				// false.
				return new ILInterpreter.IntValue(!this.IsZero());
			}

			internal override bool IsTrue()
			{
				// Truth is any non-zero value, the same rule as the Boolean case of GetValue.
				return this.IsNonZero();
			}

			/// <summary>
			/// Unchecked narrowing reads the narrow view and widens it back into 32 bits, tagged
			/// with the target type; signed targets sign-extend through int, so an SByteValue of -1
			/// is stored as -1.
			/// </summary>
			public override ILInterpreter.IntValue AsSByte()
			{
				return new ILInterpreter.IntValue((int)this.Parts.SByteValue, ILInterpreter.StackType.SByte);
			}

			/// <summary>
			/// Only the tag changes; all 32 bits are kept, so a value above 65535 stays above 65535
			/// until it is boxed.
			/// </summary>
			public ILInterpreter.IntValue AsChar()
			{
				return new ILInterpreter.IntValue(this.Parts.Int32Value, ILInterpreter.StackType.Char);
			}

			public override ILInterpreter.IntValue AsByte()
			{
				// Unsigned targets widen through uint, so Byte and UInt16 results are
				// zero-extended and never negative.
				return new ILInterpreter.IntValue((uint)this.Parts.ByteValue, ILInterpreter.StackType.Byte);
			}

			public override ILInterpreter.IntValue AsInt16()
			{
				return new ILInterpreter.IntValue((int)this.Parts.Int16Value, ILInterpreter.StackType.Int16);
			}

			public override ILInterpreter.IntValue AsUInt16()
			{
				return new ILInterpreter.IntValue((uint)this.Parts.UInt16Value, ILInterpreter.StackType.UInt16);
			}

			public override ILInterpreter.IntValue AsInt32()
			{
				return new ILInterpreter.IntValue(this.Parts.Int32Value, ILInterpreter.StackType.Int32);
			}

			public override ILInterpreter.IntValue AsUInt32()
			{
				return new ILInterpreter.IntValue(this.Parts.UInt32Value, ILInterpreter.StackType.UInt32);
			}

			public override ILInterpreter.LongValue AsInt64()
			{
				// Int64 sign-extends the signed view and UInt64 zero-extends the unsigned view, so
				// -1 becomes -1L here but 4294967295UL in AsUInt64.
				return new ILInterpreter.LongValue((long)this.Parts.Int32Value, ILInterpreter.StackType.Int64);
			}

			public override ILInterpreter.LongValue AsUInt64()
			{
				return new ILInterpreter.LongValue((ulong)this.Parts.UInt32Value, ILInterpreter.StackType.UInt64);
			}

			/// <summary>
			/// The unchecked To conversions forward to the As conversions, so the unsigned reading
			/// matters only for the checked To variants below.
			/// </summary>
			public override ILInterpreter.IntValue ToSByte()
			{
				return this.AsSByte();
			}

			public override ILInterpreter.IntValue ToInt16()
			{
				return this.AsInt16();
			}

			public override ILInterpreter.IntValue ToInt32()
			{
				return this.AsInt32();
			}

			public override ILInterpreter.LongValue ToInt64()
			{
				return this.AsInt64();
			}

			public override ILInterpreter.IntValue ToByte()
			{
				return this.AsByte();
			}

			public override ILInterpreter.IntValue ToUInt16()
			{
				return this.AsUInt16();
			}

			public override ILInterpreter.IntValue ToUInt32()
			{
				return this.AsUInt32();
			}

			public override ILInterpreter.LongValue ToUInt64()
			{
				return this.AsUInt64();
			}

			/// <summary>
			/// Checked narrowing throws OverflowException when the value does not fit the target,
			/// for example a signed view of 200 or -129 for sbyte.
			/// </summary>
			public override ILInterpreter.IntValue AsSByteChecked()
			{
				return new ILInterpreter.IntValue((int)checked((sbyte)this.Parts.Int32Value), ILInterpreter.StackType.SByte);
			}

			public override ILInterpreter.IntValue ToSByteChecked()
			{
				// Reads the unsigned view, so a value of 4294967295 overflows sbyte instead of
				// being read as -1.
				return new ILInterpreter.IntValue((int)checked((sbyte)this.Parts.UInt32Value), ILInterpreter.StackType.SByte);
			}

			public override ILInterpreter.IntValue AsInt16Checked()
			{
				return new ILInterpreter.IntValue((int)checked((short)this.Parts.Int32Value), ILInterpreter.StackType.Int16);
			}

			public override ILInterpreter.IntValue ToInt16Checked()
			{
				return new ILInterpreter.IntValue((int)checked((short)this.Parts.UInt32Value), ILInterpreter.StackType.Int16);
			}

			public override ILInterpreter.IntValue AsInt32Checked()
			{
				// A signed 32-bit view always fits int, so no overflow check is needed.
				return new ILInterpreter.IntValue(this.Parts.Int32Value, ILInterpreter.StackType.Int32);
			}

			public override ILInterpreter.IntValue ToInt32Checked()
			{
				// Throws when the unsigned view is above int.MaxValue, e.g. 2147483648.
				return new ILInterpreter.IntValue(checked((int)this.Parts.UInt32Value), ILInterpreter.StackType.Int32);
			}

			public override ILInterpreter.LongValue AsInt64Checked()
			{
				// Widening to 64 bits always fits, so neither Int64 checked variant can throw; the
				// To variant zero-extends.
				return new ILInterpreter.LongValue((long)this.Parts.Int32Value, ILInterpreter.StackType.Int64);
			}

			public override ILInterpreter.LongValue ToInt64Checked()
			{
				return new ILInterpreter.LongValue((long)this.Parts.UInt32Value, ILInterpreter.StackType.Int64);
			}

			public override ILInterpreter.IntValue AsByteChecked()
			{
				// Any negative signed view, such as -1, overflows byte, as does anything above
				// 255.
				return new ILInterpreter.IntValue((int)checked((byte)this.Parts.Int32Value), ILInterpreter.StackType.Byte);
			}

			public override ILInterpreter.IntValue ToByteChecked()
			{
				return new ILInterpreter.IntValue((int)checked((byte)this.Parts.UInt32Value), ILInterpreter.StackType.Byte);
			}

			public override ILInterpreter.IntValue AsUInt16Checked()
			{
				return new ILInterpreter.IntValue((int)checked((ushort)this.Parts.Int32Value), ILInterpreter.StackType.UInt16);
			}

			public override ILInterpreter.IntValue ToUInt16Checked()
			{
				return new ILInterpreter.IntValue((int)checked((ushort)this.Parts.UInt32Value), ILInterpreter.StackType.UInt16);
			}

			public override ILInterpreter.IntValue AsUInt32Checked()
			{
				// A negative signed view such as -5 throws, while 0 to int.MaxValue passes through
				// unchanged.
				return new ILInterpreter.IntValue(checked((uint)this.Parts.Int32Value), ILInterpreter.StackType.UInt32);
			}

			public override ILInterpreter.IntValue ToUInt32Checked()
			{
				// The unsigned 32-bit view always fits uint, so no check is needed.
				return new ILInterpreter.IntValue(this.Parts.UInt32Value, ILInterpreter.StackType.UInt32);
			}

			public override ILInterpreter.LongValue AsUInt64Checked()
			{
				// Negative values throw; non-negative ones widen into an UInt64-tagged LongValue.
				return new ILInterpreter.LongValue(checked((ulong)this.Parts.Int32Value), ILInterpreter.StackType.UInt64);
			}

			public override ILInterpreter.LongValue ToUInt64Checked()
			{
				return new ILInterpreter.LongValue((ulong)this.Parts.UInt32Value, ILInterpreter.StackType.UInt64);
			}

			public override ILInterpreter.FloatValue AsSingle()
			{
				// The float conversion rounds large magnitudes to 24 significant bits, e.g.
				// 16777217 becomes 16777216f.
				return new ILInterpreter.FloatValue((float)this.Parts.Int32Value);
			}

			public override ILInterpreter.FloatValue AsDouble()
			{
				return new ILInterpreter.FloatValue((double)this.Parts.Int32Value);
			}

			public override ILInterpreter.FloatValue ToDouble()
			{
				// Unlike AsDouble, this reads the unsigned view, so 4294967295 becomes
				// 4294967295.0 rather than -1.0.
				return new ILInterpreter.FloatValue((double)this.Parts.UInt32Value);
			}

			public override ILInterpreter.NativePointerValue AsIntPtr()
			{
				// IntPtr.Size of 8 means a 64-bit process, where the value is widened through the
				// 64-bit conversion; otherwise the 32-bit conversion is used and then widened to
				// long for the pointer constructor.
				if (IntPtr.Size == 8)
				{
					return new ILInterpreter.NativePointerValue(this.ToInt64().Bits.Int64Value);
				}
				return new ILInterpreter.NativePointerValue((long)this.ToInt32().Parts.Int32Value);
			}

			public override ILInterpreter.NativePointerValue AsUIntPtr()
			{
				if (IntPtr.Size == 8)
				{
					// Both branches zero-extend the unsigned view, so a stored 4294967295 gives
					// the same pointer value on either pointer size.
					return new ILInterpreter.NativePointerValue(this.ToUInt64().Bits.UInt64Value);
				}
				return new ILInterpreter.NativePointerValue((ulong)this.ToUInt32().Parts.UInt32Value);
			}

			public override ILInterpreter.NativePointerValue AsIntPtrChecked()
			{
				// On either pointer size the signed check cannot fail, because a 32-bit signed
				// value always fits int and long.
				if (IntPtr.Size == 8)
				{
					return new ILInterpreter.NativePointerValue(this.AsInt64Checked().Bits.Int64Value);
				}
				return new ILInterpreter.NativePointerValue((long)this.AsInt32Checked().Parts.Int32Value);
			}

			public override ILInterpreter.NativePointerValue AsUIntPtrChecked()
			{
				if (IntPtr.Size == 8)
				{
					// A negative signed view throws on both pointer sizes, through AsUInt64Checked
					// or AsUInt32Checked.
					return new ILInterpreter.NativePointerValue(this.AsUInt64Checked().Bits.UInt64Value);
				}
				return new ILInterpreter.NativePointerValue((ulong)this.AsUInt32Checked().Parts.UInt32Value);
			}

			public override ILInterpreter.NativePointerValue ToIntPtrChecked()
			{
				if (IntPtr.Size == 8)
				{
					// Only the 32-bit branch can throw, when the unsigned view exceeds
					// int.MaxValue; the 64-bit branch always fits.
					return new ILInterpreter.NativePointerValue(this.ToInt64Checked().Bits.Int64Value);
				}
				return new ILInterpreter.NativePointerValue((long)this.ToInt32Checked().Parts.Int32Value);
			}

			public override ILInterpreter.NativePointerValue ToUIntPtrChecked()
			{
				if (IntPtr.Size == 8)
				{
					return new ILInterpreter.NativePointerValue(this.ToUInt64Checked().Bits.UInt64Value);
				}
				return new ILInterpreter.NativePointerValue((ulong)this.ToUInt32Checked().Parts.UInt32Value);
			}

			public override ILInterpreter.StackValue Negate()
			{
				// Signed and signed-like tags negate the signed view; all other tags negate the
				// unsigned view in 64 bits and keep the low 32 bits, so an unsigned 1 becomes -1
				// and an unsigned 4294967295 becomes 1.
				ILInterpreter.StackType kind = this.TypeTag;
				ILInterpreter.StackValue result;
				if (kind == ILInterpreter.StackType.SByte || kind == ILInterpreter.StackType.Int16 || kind == ILInterpreter.StackType.Int32 || kind == ILInterpreter.StackType.Boolean || kind == ILInterpreter.StackType.Char)
				{
					// The result is built with the single-argument constructor, so the source tag
					// is not passed on.
					result = new ILInterpreter.IntValue(-this.Parts.Int32Value);
				}
				else
				{
					result = new ILInterpreter.IntValue((int)(-(long)this.Parts.UInt32Value));
				}
				return result;
			}

			public override ILInterpreter.StackValue Add(ILInterpreter.StackValue other)
			{
				// A container operand is unwrapped first so it is dispatched by the kind of the
				// value it holds.
				if (other.IsContainer())
				{
					other = other.Unwrap();
				}
				// An int32 operand is cast straight to IntValue, so only an IntValue may report
				// itself as int32 here.
				if (other.IsInt32())
				{
					return new ILInterpreter.IntValue(this.Parts.Int32Value + ((ILInterpreter.IntValue)other).Parts.Int32Value);
				}
				if (other.IsNativeInt())
				{
					// Addition is commutative, so the native-int operand performs the work with
					// this value as its argument and decides the result type.
					return ((ILInterpreter.NativePointerValue)other).Add(this);
				}
				throw new ILInterpreter.InvalidStackException();
			}

			public override ILInterpreter.StackValue AddChecked(ILInterpreter.StackValue other)
			{
				if (other.IsContainer())
				{
					other = other.Unwrap();
				}
				if (other.IsInt32())
				{
					// Overflow of the signed sum throws OverflowException, e.g. int.MaxValue + 1.
					return new ILInterpreter.IntValue(checked(this.Parts.Int32Value + ((ILInterpreter.IntValue)other).Parts.Int32Value));
				}
				if (other.IsNativeInt())
				{
					return ((ILInterpreter.NativePointerValue)other).AddChecked(this);
				}
				throw new ILInterpreter.InvalidStackException();
			}

			public override ILInterpreter.StackValue AddCheckedUnsigned(ILInterpreter.StackValue other)
			{
				if (other.IsContainer())
				{
					other = other.Unwrap();
				}
				if (other.IsInt32())
				{
					// Both operands are read as unsigned, so 4294967295 + 1 throws, while adding
					// two negative signed values may also throw here because their unsigned views
					// are large.
					return new ILInterpreter.IntValue(checked(this.Parts.UInt32Value + ((ILInterpreter.IntValue)other).Parts.UInt32Value));
				}
				if (other.IsNativeInt())
				{
					return ((ILInterpreter.NativePointerValue)other).AddCheckedUnsigned(this);
				}
				throw new ILInterpreter.InvalidStackException();
			}

			public override ILInterpreter.StackValue Subtract(ILInterpreter.StackValue other)
			{
				if (other.IsContainer())
				{
					other = other.Unwrap();
				}
				if (other.IsInt32())
				{
					return new ILInterpreter.IntValue(this.Parts.Int32Value - ((ILInterpreter.IntValue)other).Parts.Int32Value);
				}
				if (other.IsNativeInt())
				{
					// Subtraction is not commutative, so a method on the native operand that takes
					// this value as its argument is called instead of Subtract.
					return ((ILInterpreter.NativePointerValue)other).SubtractFrom(this);
				}
				throw new ILInterpreter.InvalidStackException();
			}

			public override ILInterpreter.StackValue SubtractChecked(ILInterpreter.StackValue other)
			{
				if (other.IsContainer())
				{
					other = other.Unwrap();
				}
				if (other.IsInt32())
				{
					// Throws when the signed difference leaves the int range, e.g. int.MinValue -
					// 1.
					return new ILInterpreter.IntValue(checked(this.Parts.Int32Value - ((ILInterpreter.IntValue)other).Parts.Int32Value));
				}
				if (other.IsNativeInt())
				{
					return ((ILInterpreter.NativePointerValue)other).SubtractCheckedFrom(this);
				}
				throw new ILInterpreter.InvalidStackException();
			}

			public override ILInterpreter.StackValue SubtractCheckedUnsigned(ILInterpreter.StackValue other)
			{
				if (other.IsContainer())
				{
					other = other.Unwrap();
				}
				if (other.IsInt32())
				{
					// Unsigned checked subtraction throws whenever the right operand is larger,
					// e.g. 0 - 1.
					return new ILInterpreter.IntValue(checked(this.Parts.UInt32Value - ((ILInterpreter.IntValue)other).Parts.UInt32Value));
				}
				if (other.IsNativeInt())
				{
					return ((ILInterpreter.NativePointerValue)other).SubtractCheckedUnsignedFrom(this);
				}
				throw new ILInterpreter.InvalidStackException();
			}

			public override ILInterpreter.StackValue Multiply(ILInterpreter.StackValue other)
			{
				if (other.IsContainer())
				{
					other = other.Unwrap();
				}
				if (other.IsInt32())
				{
					// Int32 pairs multiply in 32 bits and the result is an untagged IntValue.
					return new ILInterpreter.IntValue(this.Parts.Int32Value * ((ILInterpreter.IntValue)other).Parts.Int32Value);
				}
				if (other.IsNativeInt())
				{
					return ((ILInterpreter.NativePointerValue)other).Multiply(this);
				}
				throw new ILInterpreter.InvalidStackException();
			}

			public override ILInterpreter.StackValue MultiplyChecked(ILInterpreter.StackValue other)
			{
				if (other.IsContainer())
				{
					other = other.Unwrap();
				}
				if (other.IsInt32())
				{
					// Throws when the signed product does not fit in int, e.g. 65536 * 65536.
					return new ILInterpreter.IntValue(checked(this.Parts.Int32Value * ((ILInterpreter.IntValue)other).Parts.Int32Value));
				}
				if (other.IsNativeInt())
				{
					return ((ILInterpreter.NativePointerValue)other).MultiplyChecked(this);
				}
				throw new ILInterpreter.InvalidStackException();
			}
		}
	}
}
