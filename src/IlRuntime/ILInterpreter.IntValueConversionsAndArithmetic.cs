using System;

namespace IlRuntime
{
	internal partial class ILInterpreter
	{
		private partial class IntValue : ILInterpreter.StackOperand
		{
			/// <summary>
			/// A by-ref type is unwrapped to its element type first, so int&amp; is handled like
			/// int.
			/// </summary>
			internal override object GetValue(Type type)
			{
				bool flag = type != null && type.IsByRef;
				if (flag)
				{
					type = type.GetElementType();
				}
				// With no target type, or object, the boxed type follows the value's own stack
				// kind.
				bool flag2 = type == null || type == typeof(object);
				if (flag2)
				{
					ILInterpreter.StackType kind = this.TypeTag;
					switch (kind)
					{
					case ILInterpreter.StackType.Int32:
						return this.Parts.Int32Value;
					case ILInterpreter.StackType.UInt32:
						return this.Parts.UInt32Value;
					case ILInterpreter.StackType.Boolean:
						// Any non-zero value boxes as true, not just 1.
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
						// Unchecked narrowing keeps only the low 16 bits, so 0x10041 boxes as 'A'
						// (0x41).
						return (char)this.Parts.Int32Value;
					case ILInterpreter.StackType.Int64:
						// Sign-extends, so -1 stays -1 as a long.
						return (long)this.Parts.Int32Value;
					case ILInterpreter.StackType.UInt64:
						// Going through UInt32 zero-extends, so -1 boxes as 4294967295 rather than
						// -1.
						return (ulong)this.Parts.UInt32Value;
					default:
						return this.Parts.Int32Value;
					}
				}
				bool flag3 = type == typeof(int);
				if (flag3)
				{
					return this.Parts.Int32Value;
				}
				bool flag4 = type == typeof(uint);
				if (flag4)
				{
					return this.Parts.UInt32Value;
				}
				bool flag5 = type == typeof(short);
				if (flag5)
				{
					return this.Parts.Int16Value;
				}
				bool flag6 = type == typeof(ushort);
				if (flag6)
				{
					return this.Parts.UInt16Value;
				}
				bool flag7 = type == typeof(byte);
				if (flag7)
				{
					return this.Parts.ByteValue;
				}
				bool flag8 = type == typeof(sbyte);
				if (flag8)
				{
					return this.Parts.SByteValue;
				}
				bool flag9 = type == typeof(bool);
				if (flag9)
				{
					return !this.IsZero();
				}
				bool flag10 = type == typeof(long);
				if (flag10)
				{
					return (long)this.Parts.Int32Value;
				}
				bool flag11 = type == typeof(ulong);
				if (flag11)
				{
					return (ulong)this.Parts.UInt32Value;
				}
				bool flag12 = type == typeof(char);
				if (flag12)
				{
					return (char)this.Parts.Int32Value;
				}
				bool flag13 = type == typeof(IntPtr);
				if (flag13)
				{
					return new IntPtr(this.Parts.Int32Value);
				}
				bool flag14 = type == typeof(UIntPtr);
				if (flag14)
				{
					return new UIntPtr(this.Parts.UInt32Value);
				}
				// Control reaches here only with a non-null type; any non-enum type that is not
				// matched above throws InvalidStackException.
				bool isEnum = type.IsEnum;
				if (isEnum)
				{
					return this.ConvertToEnum(type);
				}
				throw new ILInterpreter.InvalidStackException();
			}

			/// <summary>
			/// Enum.GetUnderlyingType throws ArgumentException if the type is not an enum.
			/// </summary>
			internal object ConvertToEnum(Type type)
			{
				Type underlyingType = Enum.GetUnderlyingType(type);
				bool flag = underlyingType == typeof(int);
				if (flag)
				{
					return Enum.ToObject(type, this.Parts.Int32Value);
				}
				bool flag2 = underlyingType == typeof(uint);
				if (flag2)
				{
					return Enum.ToObject(type, this.Parts.UInt32Value);
				}
				bool flag3 = underlyingType == typeof(short);
				if (flag3)
				{
					return Enum.ToObject(type, this.Parts.Int16Value);
				}
				bool flag4 = underlyingType == typeof(ushort);
				if (flag4)
				{
					return Enum.ToObject(type, this.Parts.UInt16Value);
				}
				bool flag5 = underlyingType == typeof(byte);
				if (flag5)
				{
					return Enum.ToObject(type, this.Parts.ByteValue);
				}
				bool flag6 = underlyingType == typeof(sbyte);
				if (flag6)
				{
					return Enum.ToObject(type, this.Parts.SByteValue);
				}
				bool flag7 = underlyingType == typeof(long);
				if (flag7)
				{
					return Enum.ToObject(type, (long)this.Parts.Int32Value);
				}
				bool flag8 = underlyingType == typeof(ulong);
				if (flag8)
				{
					return Enum.ToObject(type, (ulong)this.Parts.UInt32Value);
				}
				bool flag9 = underlyingType == typeof(char);
				if (flag9)
				{
					// Enum.ToObject has no char overload, so the low 16 bits are passed as ushort.
					return Enum.ToObject(type, (ushort)this.Parts.Int32Value);
				}
				// Any other underlying type receives the raw Int32 value.
				return Enum.ToObject(type, this.Parts.Int32Value);
			}

			/// <summary>
			/// Normalises to 0 or 1, so 5 becomes 1 and 0 stays 0.
			/// </summary>
			public override ILInterpreter.IntValue AsBoolean()
			{
				return new ILInterpreter.IntValue(!this.IsZero());
			}

			internal override bool IsTrue()
			{
				return this.IsNonZero();
			}

			/// <summary>
			/// Keeps the low byte and sign-extends it, so 200 becomes -56 and 0x1FF becomes -1.
			/// </summary>
			public override ILInterpreter.IntValue AsSByte()
			{
				return new ILInterpreter.IntValue((int)this.Parts.SByteValue, ILInterpreter.StackType.SByte);
			}

			public ILInterpreter.IntValue AsChar()
			{
				return new ILInterpreter.IntValue(this.Parts.Int32Value, ILInterpreter.StackType.Char);
			}

			/// <summary>
			/// Keeps the low byte with zero extension, so 0x1FF becomes 255 and -1 becomes 255.
			/// </summary>
			public override ILInterpreter.IntValue AsByte()
			{
				return new ILInterpreter.IntValue((uint)this.Parts.ByteValue, ILInterpreter.StackType.Byte);
			}

			/// <summary>
			/// Keeps the low 16 bits, sign-extended, so 0x8000 becomes -32768.
			/// </summary>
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

			/// <summary>
			/// Sign-extends, so -1 becomes -1L.
			/// </summary>
			public override ILInterpreter.LongValue AsInt64()
			{
				return new ILInterpreter.LongValue((long)this.Parts.Int32Value, ILInterpreter.StackType.Int64);
			}

			/// <summary>
			/// Zero-extends, so -1 becomes 4294967295.
			/// </summary>
			public override ILInterpreter.LongValue AsUInt64()
			{
				return new ILInterpreter.LongValue((ulong)this.Parts.UInt32Value, ILInterpreter.StackType.UInt64);
			}

			/// <summary>
			/// The unchecked To* forms delegate to their As* counterparts, so both give the same
			/// results.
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

			public override ILInterpreter.IntValue AsSByteChecked()
			{
				// The source is read as signed: 200 throws OverflowException, -1 passes and stays
				// -1.
				return new ILInterpreter.IntValue((int)checked((sbyte)this.Parts.Int32Value), ILInterpreter.StackType.SByte);
			}

			public override ILInterpreter.IntValue ToSByteChecked()
			{
				// The source is read as unsigned, so -1 (0xFFFFFFFF) throws OverflowException
				// here, while AsSByteChecked accepts it.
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
				// Every Int32 fits in Int32, so no overflow check is needed.
				return new ILInterpreter.IntValue(this.Parts.Int32Value, ILInterpreter.StackType.Int32);
			}

			public override ILInterpreter.IntValue ToInt32Checked()
			{
				// Any negative Int32 reads as above int.MaxValue when unsigned, so it throws
				// OverflowException.
				return new ILInterpreter.IntValue(checked((int)this.Parts.UInt32Value), ILInterpreter.StackType.Int32);
			}

			public override ILInterpreter.LongValue AsInt64Checked()
			{
				return new ILInterpreter.LongValue((long)this.Parts.Int32Value, ILInterpreter.StackType.Int64);
			}

			public override ILInterpreter.LongValue ToInt64Checked()
			{
				// Zero-extending a UInt32 always fits in Int64, so this can never throw.
				return new ILInterpreter.LongValue((long)this.Parts.UInt32Value, ILInterpreter.StackType.Int64);
			}

			public override ILInterpreter.IntValue AsByteChecked()
			{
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
				// Negative values throw OverflowException; 0 through int.MaxValue pass unchanged.
				return new ILInterpreter.IntValue(checked((uint)this.Parts.Int32Value), ILInterpreter.StackType.UInt32);
			}

			public override ILInterpreter.IntValue ToUInt32Checked()
			{
				return new ILInterpreter.IntValue(this.Parts.UInt32Value, ILInterpreter.StackType.UInt32);
			}

			public override ILInterpreter.LongValue AsUInt64Checked()
			{
				// Negative values throw OverflowException, and every non-negative Int32 fits.
				return new ILInterpreter.LongValue(checked((ulong)this.Parts.Int32Value), ILInterpreter.StackType.UInt64);
			}

			public override ILInterpreter.LongValue ToUInt64Checked()
			{
				// A UInt32 always fits in UInt64, so no check is needed.
				return new ILInterpreter.LongValue((ulong)this.Parts.UInt32Value, ILInterpreter.StackType.UInt64);
			}

			public override ILInterpreter.FloatValue AsSingle()
			{
				// Float keeps only 24 bits of mantissa, so 16777217 becomes 16777216.
				return new ILInterpreter.FloatValue((float)this.Parts.Int32Value);
			}

			public override ILInterpreter.FloatValue AsDouble()
			{
				// Every Int32 converts to double exactly.
				return new ILInterpreter.FloatValue((double)this.Parts.Int32Value);
			}

			public override ILInterpreter.FloatValue ToDouble()
			{
				// The bits are read as unsigned, so -1 becomes 4294967295.0.
				return new ILInterpreter.FloatValue((double)this.Parts.UInt32Value);
			}

			public override ILInterpreter.NativePointerValue AsIntPtr()
			{
				// IntPtr.Size is 8 only in a 64-bit process, and it chooses how wide the pointer
				// value is built.
				bool flag = IntPtr.Size == 8;
				if (flag)
				{
					return new ILInterpreter.NativePointerValue(this.ToInt64().Bits.Int64Value);
				}
				// In a 32-bit process the value is passed through as a 32-bit signed value.
				return new ILInterpreter.NativePointerValue((long)this.ToInt32().Parts.Int32Value);
			}

			public override ILInterpreter.NativePointerValue AsUIntPtr()
			{
				bool flag = IntPtr.Size == 8;
				if (flag)
				{
					return new ILInterpreter.NativePointerValue(this.ToUInt64().Bits.UInt64Value);
				}
				// In a 32-bit process the value is zero-extended from 32 bits.
				return new ILInterpreter.NativePointerValue((ulong)this.ToUInt32().Parts.UInt32Value);
			}

			public override ILInterpreter.NativePointerValue ToIntPtr()
			{
				bool flag = IntPtr.Size == 8;
				if (flag)
				{
					return new ILInterpreter.NativePointerValue(this.AsInt64Checked().Bits.Int64Value);
				}
				return new ILInterpreter.NativePointerValue((long)this.AsInt32Checked().Parts.Int32Value);
			}

			public override ILInterpreter.NativePointerValue ToUIntPtr()
			{
				bool flag = IntPtr.Size == 8;
				if (flag)
				{
					return new ILInterpreter.NativePointerValue(this.AsUInt64Checked().Bits.UInt64Value);
				}
				return new ILInterpreter.NativePointerValue((ulong)this.AsUInt32Checked().Parts.UInt32Value);
			}

			public override ILInterpreter.NativePointerValue AsIntPtrChecked()
			{
				bool flag = IntPtr.Size == 8;
				if (flag)
				{
					return new ILInterpreter.NativePointerValue(this.ToInt64Checked().Bits.Int64Value);
				}
				return new ILInterpreter.NativePointerValue((long)this.ToInt32Checked().Parts.Int32Value);
			}

			public override ILInterpreter.NativePointerValue AsUIntPtrChecked()
			{
				bool flag = IntPtr.Size == 8;
				if (flag)
				{
					return new ILInterpreter.NativePointerValue(this.ToUInt64Checked().Bits.UInt64Value);
				}
				return new ILInterpreter.NativePointerValue((ulong)this.ToUInt32Checked().Parts.UInt32Value);
			}

			public override ILInterpreter.StackValue Negate()
			{
				ILInterpreter.StackType kind = this.TypeTag;
				bool flag = kind == ILInterpreter.StackType.SByte || kind == ILInterpreter.StackType.Int16 || kind == ILInterpreter.StackType.Int32 || kind == ILInterpreter.StackType.Boolean || kind == ILInterpreter.StackType.Char;
				ILInterpreter.StackValue result;
				if (flag)
				{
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
				// A container operand is unwrapped first, so the checks below see the value it
				// holds.
				bool flag = other.IsContainer();
				if (flag)
				{
					other = other.Unwrap();
				}
				// An int32 operand is cast straight to IntValue, so only an IntValue may report
				// itself as int32 here.
				bool flag2 = other.IsInt32();
				if (flag2)
				{
					// Unchecked addition wraps, so int.MaxValue + 1 gives int.MinValue.
					return new ILInterpreter.IntValue(this.Parts.Int32Value + ((ILInterpreter.IntValue)((object)other)).Parts.Int32Value);
				}
				bool flag3 = other.IsNativeInt();
				if (flag3)
				{
					// A pointer operand takes over the work, with this value passed as its
					// argument.
					return ((ILInterpreter.NativePointerValue)((object)other)).Add(this);
				}
				throw new ILInterpreter.InvalidStackException();
			}

			public override ILInterpreter.StackValue AddChecked(ILInterpreter.StackValue other)
			{
				bool flag = other.IsContainer();
				if (flag)
				{
					other = other.Unwrap();
				}
				bool flag2 = other.IsInt32();
				if (flag2)
				{
					return new ILInterpreter.IntValue(checked(this.Parts.Int32Value + ((ILInterpreter.IntValue)((object)other)).Parts.Int32Value));
				}
				bool flag3 = other.IsNativeInt();
				if (flag3)
				{
					return ((ILInterpreter.NativePointerValue)((object)other)).AddChecked(this);
				}
				throw new ILInterpreter.InvalidStackException();
			}

			public override ILInterpreter.StackValue AddCheckedUnsigned(ILInterpreter.StackValue other)
			{
				bool flag = other.IsContainer();
				if (flag)
				{
					other = other.Unwrap();
				}
				bool flag2 = other.IsInt32();
				if (flag2)
				{
					return new ILInterpreter.IntValue(checked(this.Parts.UInt32Value + ((ILInterpreter.IntValue)((object)other)).Parts.UInt32Value));
				}
				bool flag3 = other.IsNativeInt();
				if (flag3)
				{
					return ((ILInterpreter.NativePointerValue)((object)other)).AddCheckedUnsigned(this);
				}
				throw new ILInterpreter.InvalidStackException();
			}

			public override ILInterpreter.StackValue Subtract(ILInterpreter.StackValue other)
			{
				bool flag = other.IsContainer();
				if (flag)
				{
					other = other.Unwrap();
				}
				bool flag2 = other.IsInt32();
				if (flag2)
				{
					return new ILInterpreter.IntValue(this.Parts.Int32Value - ((ILInterpreter.IntValue)((object)other)).Parts.Int32Value);
				}
				bool flag3 = other.IsNativeInt();
				if (flag3)
				{
					return ((ILInterpreter.NativePointerValue)((object)other)).SubtractFrom(this);
				}
				throw new ILInterpreter.InvalidStackException();
			}

			public override ILInterpreter.StackValue SubtractChecked(ILInterpreter.StackValue other)
			{
				bool flag = other.IsContainer();
				if (flag)
				{
					other = other.Unwrap();
				}
				bool flag2 = other.IsInt32();
				if (flag2)
				{
					return new ILInterpreter.IntValue(checked(this.Parts.Int32Value - ((ILInterpreter.IntValue)((object)other)).Parts.Int32Value));
				}
				bool flag3 = other.IsNativeInt();
				if (flag3)
				{
					return ((ILInterpreter.NativePointerValue)((object)other)).SubtractCheckedFrom(this);
				}
				throw new ILInterpreter.InvalidStackException();
			}

			public override ILInterpreter.StackValue SubtractCheckedUnsigned(ILInterpreter.StackValue other)
			{
				bool flag = other.IsContainer();
				if (flag)
				{
					other = other.Unwrap();
				}
				bool flag2 = other.IsInt32();
				if (flag2)
				{
					return new ILInterpreter.IntValue(checked(this.Parts.UInt32Value - ((ILInterpreter.IntValue)((object)other)).Parts.UInt32Value));
				}
				bool flag3 = other.IsNativeInt();
				if (flag3)
				{
					return ((ILInterpreter.NativePointerValue)((object)other)).SubtractCheckedUnsignedFrom(this);
				}
				throw new ILInterpreter.InvalidStackException();
			}

			public override ILInterpreter.StackValue Multiply(ILInterpreter.StackValue other)
			{
				bool flag = other.IsContainer();
				if (flag)
				{
					other = other.Unwrap();
				}
				bool flag2 = other.IsInt32();
				if (flag2)
				{
					return new ILInterpreter.IntValue(this.Parts.Int32Value * ((ILInterpreter.IntValue)((object)other)).Parts.Int32Value);
				}
				bool flag3 = other.IsNativeInt();
				if (flag3)
				{
					return ((ILInterpreter.NativePointerValue)((object)other)).Multiply(this);
				}
				throw new ILInterpreter.InvalidStackException();
			}

			public override ILInterpreter.StackValue MultiplyChecked(ILInterpreter.StackValue other)
			{
				bool flag = other.IsContainer();
				if (flag)
				{
					other = other.Unwrap();
				}
				bool flag2 = other.IsInt32();
				if (flag2)
				{
					return new ILInterpreter.IntValue(checked(this.Parts.Int32Value * ((ILInterpreter.IntValue)((object)other)).Parts.Int32Value));
				}
				bool flag3 = other.IsNativeInt();
				if (flag3)
				{
					return ((ILInterpreter.NativePointerValue)((object)other)).MultiplyChecked(this);
				}
				throw new ILInterpreter.InvalidStackException();
			}
		}
	}
}
