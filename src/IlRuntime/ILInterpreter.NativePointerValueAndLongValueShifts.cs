/*
 * Represents native-sized integers and pointers on the interpreter's evaluation stack, and
 * supplies shift, equality and ordering operations for 64-bit stack values. A NativePointerValue
 * keeps its number in Inner, a LongValue when IntPtr.Size is 8 and an IntValue otherwise, and
 * every read casts Inner by the same size test, so the two must stay in step. Storing into a
 * NativePointerValue writes through the address it holds instead of replacing it, except when
 * CopyFrom is given another native int. LongValue operations first unwrap container operands, then
 * accept only the operand kinds each method checks and throw InvalidStackException for anything
 * else.
 */
using System;

namespace IlRuntime
{
	internal partial class ILInterpreter
  {
		private partial class NativePointerValue : StackOperand
    {
      /// <summary>
      /// Holds the number: a LongValue on 64-bit processes and an IntValue on 32-bit ones.
      /// GetNativeInt, GetValue and Attach cast it to the matching type, so storing the other width
      /// here makes those casts throw.
      /// </summary>
      public StackOperand Inner;

      /// <summary>
      /// The stack type GetValue goes by when no target type is given: NativeInt yields IntPtr and
      /// any other tag yields UIntPtr. The constructors set it apart from Kind, so the two can
      /// differ.
      /// </summary>
      public StackType TypeTag;

      /// <summary>
      /// Another native int replaces this value's Inner and TypeTag, sharing the source's Inner
      /// object instead of duplicating it. Any other source is written through the address this
      /// value holds, by way of Attach.
      /// </summary>
      internal void CopyFrom(StackValue source)
      {
        if (source.IsNativeInt())
        {
          Inner = ((NativePointerValue)source).Inner;
          TypeTag = ((NativePointerValue)source).TypeTag;
        }
        else
        {
          Attach(source);
        }
      }

      /// <summary>
      /// Treats Inner as an address and stores the source's value into the memory there. The number
      /// held by this object does not change.
      /// </summary>
      internal override unsafe void Attach(StackValue source)
      {
        if (source.IsNativeInt())
        {
          // Native-int source: its number is read at the same width as the target address and
          // stored as 8 bytes on 64-bit processes and 4 bytes otherwise.
          if (IntPtr.Size == 8)
          {
            long* target = (long*)(void*)new IntPtr(((LongValue)Inner)
              .Bits
              .Int64Value);
            IntPtr value = new IntPtr(((LongValue)((NativePointerValue)source).Inner)
              .Bits
              .Int64Value);
            *target = value.ToInt64();
          }
          else
          {
            int* target = (int*)(void*)new IntPtr(((IntValue)Inner)
              .Parts
              .Int32Value);
            IntPtr value = new IntPtr(((IntValue)((NativePointerValue)source).Inner)
              .Parts
              .Int32Value);
            *target = value.ToInt32();
          }
          return;
        }
        // For any other source, the width written comes from the boxed value's runtime type, not
        // from TypeTag.
        object? boxed = source.GetValue(null);
        // A null boxed value writes nothing and returns without error.
        if (boxed != null)
        {
          IntPtr address;
          if (IntPtr.Size == 8)
          {
            address = new IntPtr(((LongValue)Inner)
              .Bits
              .Int64Value);
          }
          else
          {
            address = new IntPtr(((IntValue)Inner)
              .Parts
              .Int32Value);
          }
          // Strings are skipped without writing anything.
          if (boxed.GetType() == typeof(string))
            return;
          if (boxed.GetType() == typeof(byte))
          {
            byte* target = (byte*)(void*)address;
            *target = (byte)boxed;
            return;
          }
          if (boxed.GetType() == typeof(sbyte))
          {
            sbyte* target = (sbyte*)(void*)address;
            *target = (sbyte)boxed;
            return;
          }
          if (boxed.GetType() == typeof(short))
          {
            short* target = (short*)(void*)address;
            *target = (short)boxed;
            return;
          }
          if (boxed.GetType() == typeof(ushort))
          {
            ushort* target = (ushort*)(void*)address;
            *target = (ushort)boxed;
            return;
          }
          if (boxed.GetType() == typeof(int))
          {
            int* target = (int*)(void*)address;
            *target = (int)boxed;
            return;
          }
          // Unsigned types are stored through a signed pointer of the same width; in the default
          // unchecked context the bits are kept, so uint 4294967295 lands as int -1, the same four
          // bytes.
          if (boxed.GetType() == typeof(uint))
          {
            int* target = (int*)(void*)address;
            *target = (int)((uint)boxed);
            return;
          }
          if (boxed.GetType() == typeof(long))
          {
            long* target = (long*)(void*)address;
            *target = (long)boxed;
            return;
          }
          if (boxed.GetType() == typeof(ulong))
          {
            long* target = (long*)(void*)address;
            *target = (long)((ulong)boxed);
            return;
          }
          if (boxed.GetType() == typeof(float))
          {
            float* target = (float*)(void*)address;
            *target = (float)boxed;
            return;
          }
          if (boxed.GetType() == typeof(double))
          {
            double* target = (double*)(void*)address;
            *target = (double)boxed;
            return;
          }
          if (boxed.GetType() == typeof(bool))
          {
            bool* target = (bool*)(void*)address;
            *target = (bool)boxed;
            return;
          }
          if (boxed.GetType() == typeof(nint))
          {
            nint* target = (nint*)(void*)address;
            *target = (nint)boxed;
            return;
          }
          if (boxed.GetType() == typeof(nuint))
          {
            nint* target = (nint*)(void*)address;
            *target = (nint)((nuint)boxed);
            return;
          }
          if (boxed.GetType() == typeof(char))
          {
            char* target = (char*)(void*)address;
            *target = (char)boxed;
            return;
          }
          // Any other runtime type, such as decimal or a struct, is rejected.
          throw new InvalidStackException();
        }
      }

      /// <summary>
      /// Assigning into a native pointer on the stack is a store through it, the same as Attach.
      /// </summary>
      internal override void Assign(StackValue source)
      {
        Attach(source);
      }

      public NativePointerValue(IntPtr value)
      {
        Kind = HandleKind.NativeInt;
        if (IntPtr.Size == 8)
        {
          Inner = new LongValue(value.ToInt64());
        }
        else
        {
          Inner = new IntValue(value.ToInt32());
        }
        TypeTag = StackType.NativeInt;
      }

      /// <summary>
      /// On a 64-bit process ToUInt64 feeds a LongValue and on 32-bit ToUInt32 feeds an IntValue.
      /// Kind is NativeInt here even though the input is unsigned; only the ulong constructors set
      /// NativeUInt.
      /// </summary>
      public NativePointerValue(UIntPtr value)
      {
        Kind = HandleKind.NativeInt;
        if (IntPtr.Size == 8)
        {
          Inner = new LongValue(value.ToUInt64());
        }
        else
        {
          Inner = new IntValue(value.ToUInt32());
        }
        TypeTag = StackType.NativeInt;
      }

      /// <summary>
      /// Zero, which is also the starting point Duplicate builds its copy from.
      /// </summary>
      public NativePointerValue()
      {
        Kind = HandleKind.NativeInt;
        if (IntPtr.Size == 8)
        {
          Inner = new LongValue(0L);
        }
        else
        {
          Inner = new IntValue(0);
        }
        TypeTag = StackType.NativeInt;
      }

      /// <summary>
      /// Inner is duplicated so the copy changes on its own. Kind comes from the parameterless
      /// constructor, so a copy of a NativeUInt value has Kind NativeInt while keeping the original
      /// TypeTag.
      /// </summary>
      public override StackOperand Duplicate()
      {
        return new NativePointerValue
        {
          Inner = Inner.Duplicate(),
          TypeTag = TypeTag
        };
      }

      public NativePointerValue(long value)
      {
        Kind = HandleKind.NativeInt;
        if (IntPtr.Size == 8)
        {
          Inner = new LongValue(value);
        }
        else
        {
          // On a 32-bit process the cast keeps only the low 32 bits: 0x1_0000_0005 becomes 5.
          Inner = new IntValue((int)value);
        }
        TypeTag = StackType.NativeInt;
      }

      /// <summary>
      /// Same width handling as the long constructor above, but with a caller-chosen TypeTag.
      /// </summary>
      public NativePointerValue(long value, StackType type)
      {
        Kind = HandleKind.NativeInt;
        if (IntPtr.Size == 8)
        {
          Inner = new LongValue(value);
        }
        else
        {
          Inner = new IntValue((int)value);
        }
        TypeTag = type;
      }

      /// <summary>
      /// Kind is NativeUInt here, but the overload taking a type lets TypeTag differ from it.
      /// </summary>
      public NativePointerValue(ulong value)
      {
        Kind = HandleKind.NativeUInt;
        if (IntPtr.Size == 8)
        {
          Inner = new LongValue(value);
        }
        else
        {
          Inner = new IntValue((uint)value);
        }
        TypeTag = StackType.NativeUInt;
      }

      /// <summary>
      /// Like the ulong constructor above with an explicit TypeTag. On 32-bit the cast keeps the
      /// low 32 bits, so 0x1_0000_0001 becomes 1.
      /// </summary>
      public NativePointerValue(ulong value, StackType type)
      {
        Kind = HandleKind.NativeUInt;
        if (IntPtr.Size == 8)
        {
          Inner = new LongValue(value);
        }
        else
        {
          Inner = new IntValue((uint)value);
        }
        TypeTag = type;
      }

      /// <summary>
      /// Zero means a null address. IsNonZero and IsTrue derive from this, so a truth test treats
      /// any non-null pointer as true.
      /// </summary>
      public override bool IsZero()
      {
        return Inner.IsZero();
      }

      public override bool IsNonZero()
      {
        return !IsZero();
      }

      internal override bool IsTrue()
      {
        return IsNonZero();
      }

      internal override bool IsAddress()
      {
        return true;
      }

      /// <summary>
      /// Native int and native uint targets return this same instance with TypeTag unchanged, while
      /// Pointer returns an independent copy. The integer targets forward to Inner, so their
      /// truncation rules are those of LongValue or IntValue. Any other target throws, with the
      /// InvalidConversion fault name as the message.
      /// </summary>
      public override StackValue ConvertTo(StackType target)
      {
        switch (target)
        {
          case StackType.NativeInt:
            return this;
          case StackType.NativeUInt:
            return this;
          case StackType.Boolean:
            return AsBoolean();
          case StackType.SByte:
            return AsSByte();
          case StackType.Byte:
            return AsByte();
          case StackType.Int16:
            return AsInt16();
          case StackType.UInt16:
            return AsUInt16();
          case StackType.Int32:
            return AsInt32();
          case StackType.UInt32:
            return AsUInt32();
          case StackType.Int64:
            return AsInt64();
          case StackType.UInt64:
            return AsUInt64();
          case StackType.Pointer:
            return Duplicate();
          default:
            throw new Exception(ArithmeticFault.InvalidConversion.ToString());
        }
      }

      /// <summary>
      /// Rebuilds the address from Inner with the same size test the constructors used.
      /// </summary>
      internal nint GetNativeInt()
      {
        if (IntPtr.Size == 8)
        {
          return new IntPtr(((LongValue)Inner).Bits.Int64Value);
        }
        return new IntPtr(((IntValue)Inner).Parts.Int32Value);
      }

      /// <summary>
      /// Produces a boxed IntPtr or UIntPtr. A by-ref type is reduced to its element type first, so
      /// ref nint is served as nint.
      /// </summary>
      internal override object? GetValue(Type? type)
      {
        if (type != null && type.IsByRef)
        {
          type = type.GetElementType();
        }
        if (type == typeof(nint))
        {
          if (IntPtr.Size == 8)
          {
            return new IntPtr(((LongValue)Inner).Bits.Int64Value);
          }
          return new IntPtr(((IntValue)Inner).Parts.Int32Value);
        }
        // An explicit nuint request overrides TypeTag. With all 64 bits set, nint gives IntPtr -1
        // and nuint gives UIntPtr 18446744073709551615.
        if (type == typeof(nuint))
        {
          if (IntPtr.Size == 8)
          {
            return new UIntPtr(((LongValue)Inner).Bits.UInt64Value);
          }
          return new UIntPtr(((IntValue)Inner).Parts.UInt32Value);
        }
        // With no usable type hint, TypeTag picks IntPtr for NativeInt and UIntPtr for every other
        // tag.
        if (type == null || type == typeof(object))
        {
          if (IntPtr.Size == 8)
          {
            if (TypeTag == StackType.NativeInt)
            {
              return new IntPtr(((LongValue)Inner).Bits.Int64Value);
            }
            return new UIntPtr(((LongValue)Inner).Bits.UInt64Value);
          }
          if (TypeTag == StackType.NativeInt)
          {
            return new IntPtr(((IntValue)Inner).Parts.Int32Value);
          }
          return new UIntPtr(((IntValue)Inner).Parts.UInt32Value);
        }
        // Any other requested type, including int or long, is rejected and not converted.
        throw new InvalidStackException();
      }

      /// <summary>
      /// The As conversions forward to Inner, so truncation and sign handling are those of the
      /// underlying LongValue or IntValue.
      /// </summary>
      public override IntValue AsBoolean()
      {
        return Inner.AsBoolean();
      }

      public override IntValue AsSByte()
      {
        return Inner.AsSByte();
      }

      public override IntValue AsByte()
      {
        return Inner.AsByte();
      }

      public override IntValue AsInt16()
      {
        return Inner.AsInt16();
      }

      public override IntValue AsUInt16()
      {
        return Inner.AsUInt16();
      }

      public override IntValue AsInt32()
      {
        return Inner.AsInt32();
      }

      public override IntValue AsUInt32()
      {
        return Inner.AsUInt32();
      }

      public override LongValue AsInt64()
      {
        return Inner.AsInt64();
      }

      public override LongValue AsUInt64()
      {
        return Inner.AsUInt64();
      }

      /// <summary>
      /// For native ints the unchecked To conversions are identical to the As ones.
      /// </summary>
      public override IntValue ToSByte()
      {
        return AsSByte();
      }

      public override IntValue ToInt16()
      {
        return AsInt16();
      }

      public override IntValue ToInt32()
      {
        return AsInt32();
      }

      public override LongValue ToInt64()
      {
        return AsInt64();
      }

      public override IntValue ToByte()
      {
        return AsByte();
      }

      public override IntValue ToUInt16()
      {
        return AsUInt16();
      }

      public override IntValue ToUInt32()
      {
        return AsUInt32();
      }

      public override LongValue ToUInt64()
      {
        return AsUInt64();
      }

      /// <summary>
      /// The checked variants also forward to Inner, which decides when an out-of-range value
      /// fails.
      /// </summary>
      public override IntValue AsSByteChecked()
      {
        return Inner.AsSByteChecked();
      }

      public override IntValue ToSByteChecked()
      {
        return Inner.ToSByteChecked();
      }
    }

		private partial class LongValue : StackOperand
    {
      /// <summary>
      /// An Int64 count uses the Int32Value view of its Bits, and an Int32 or native int count goes
      /// through AsInt32. C# masks a long shift count to its low six bits, so shifting by 65 is the
      /// same as shifting by 1.
      /// </summary>
      public override StackValue ShiftLeft(StackValue other)
      {
        if (other.IsContainer())
        {
          other = other.Unwrap();
        }
        if (other.IsInt64())
        {
          return new LongValue(Bits.Int64Value << ((LongValue)other)
            .Bits
            .Int32Value);
        }
        if (other.IsInt32OrNativeInt())
        {
          return new LongValue(Bits.Int64Value << ((StackOperand)other)
            .AsInt32()
            .Parts
            .Int32Value);
        }
        throw new InvalidStackException();
      }

      /// <summary>
      /// Arithmetic shift: the sign bit is copied in, so -8 shifted right by 1 gives -4.
      /// </summary>
      public override StackValue ShiftRight(StackValue other)
      {
        if (other.IsContainer())
        {
          other = other.Unwrap();
        }
        if (other.IsInt64())
        {
          return new LongValue(Bits.Int64Value >> ((LongValue)other)
            .Bits
            .Int32Value);
        }
        if (other.IsInt32OrNativeInt())
        {
          return new LongValue(Bits.Int64Value >> ((StackOperand)other)
            .AsInt32()
            .Parts
            .Int32Value);
        }
        throw new InvalidStackException();
      }

      /// <summary>
      /// Logical shift on the unsigned view: -8, stored as 0xFFFFFFFFFFFFFFF8, shifted by 1 gives
      /// 0x7FFFFFFFFFFFFFFC, a large positive value.
      /// </summary>
      public override StackValue ShiftRightUnsigned(StackValue other)
      {
        if (other.IsContainer())
        {
          other = other.Unwrap();
        }
        if (other.IsInt64())
        {
          return new LongValue(Bits.UInt64Value >> ((LongValue)other)
            .Bits
            .Int32Value);
        }
        if (other.IsInt32OrNativeInt())
        {
          return new LongValue(Bits.UInt64Value >> ((StackOperand)other)
            .AsInt32()
            .Parts
            .Int32Value);
        }
        throw new InvalidStackException();
      }

      /// <summary>
      /// Values whose TypeTag is not Int64 print as unsigned, so all bits set prints
      /// 18446744073709551615 instead of -1.
      /// </summary>
      public override string ToString()
      {
        if (TypeTag == StackType.Int64)
        {
          return Bits.Int64Value.ToString();
        }
        return Bits.UInt64Value.ToString();
      }

      /// <summary>
      /// A LongValue is already a plain value, so callers that unwrap containers get it back
      /// unchanged.
      /// </summary>
      internal override StackValue Unwrap()
      {
        return this;
      }

      internal override bool IsInteger()
      {
        return true;
      }

      /// <summary>
      /// Objects and containers are asked to do the comparison instead, with the operands reversed.
      /// After that only another Int64 can be equal, so a 5 held as Int32 is not equal to a 5 held
      /// here.
      /// </summary>
      internal override bool IsEqual(StackValue other)
      {
        if (other.IsObject())
        {
          return ((ObjectReference)other).IsEqual(this);
        }
        if (other.IsContainer())
        {
          return ((IValueHolder)other).IsEqual(this);
        }
        StackValue unwrapped = other.Unwrap();
        if (!unwrapped.IsInt64())
        {
          return false;
        }
        return Bits.Int64Value == ((LongValue)unwrapped)
          .Bits
          .Int64Value;
      }

      /// <summary>
      /// Returns the value itself when it is a StackOperand, otherwise the unwrapped content of a
      /// container, and otherwise null.
      /// </summary>
      private static StackOperand AsNumericValue(StackValue value)
      {
        StackOperand operand = value as StackOperand;
        if (operand == null && value.IsContainer())
        {
          operand = (value.Unwrap() as StackOperand);
        }
        return operand;
      }

      /// <summary>
      /// Unlike IsEqual, an object operand gives false here without being asked. A non-Int64
      /// operand also gives false, so such a pair is neither equal nor not equal. Comparing the
      /// unsigned views gives the same answer as the signed ones, because the bits are identical.
      /// </summary>
      internal override bool IsNotEqual(StackValue other)
      {
        if (other.IsObject())
        {
          return false;
        }
        if (other.IsContainer())
        {
          return ((IValueHolder)other).IsNotEqual(this);
        }
        StackValue unwrapped = other.Unwrap();
        if (!unwrapped.IsInt64())
        {
          return false;
        }
        return Bits.UInt64Value != ((LongValue)unwrapped)
          .Bits
          .UInt64Value;
      }

      /// <summary>
      /// Ordering accepts only Int64 operands after unwrapping and throws for anything else. The
      /// signed and unsigned methods differ on negative numbers: -1 is less than 1 when signed, but
      /// as unsigned it is 18446744073709551615 and therefore greater.
      /// </summary>
      public override bool IsGreaterOrEqual(StackValue other)
      {
        if (other.IsContainer())
        {
          other = other.Unwrap();
        }
        if (other.IsInt64())
        {
          return Bits.Int64Value >= ((LongValue)other)
            .Bits
            .Int64Value;
        }
        throw new InvalidStackException();
      }

      /// <summary>
      /// Same check as above, but it compares the bit patterns as ulong.
      /// </summary>
      public override bool IsGreaterOrEqualUnsigned(StackValue other)
      {
        if (other.IsContainer())
        {
          other = other.Unwrap();
        }
        if (other.IsInt64())
        {
          return Bits.UInt64Value >= ((LongValue)other)
            .Bits
            .UInt64Value;
        }
        throw new InvalidStackException();
      }

      public override bool IsGreaterThan(StackValue other)
      {
        if (other.IsContainer())
        {
          other = other.Unwrap();
        }
        if (other.IsInt64())
        {
          return Bits.Int64Value > ((LongValue)other)
            .Bits
            .Int64Value;
        }
        throw new InvalidStackException();
      }

      public override bool IsGreaterThanUnsigned(StackValue other)
      {
        if (other.IsContainer())
        {
          other = other.Unwrap();
        }
        if (other.IsInt64())
        {
          return Bits.UInt64Value > ((LongValue)other)
            .Bits
            .UInt64Value;
        }
        throw new InvalidStackException();
      }

      public override bool IsLessOrEqual(StackValue other)
      {
        if (other.IsContainer())
        {
          other = other.Unwrap();
        }
        if (other.IsInt64())
        {
          return Bits.Int64Value <= ((LongValue)other)
            .Bits
            .Int64Value;
        }
        throw new InvalidStackException();
      }

      public override bool IsLessOrEqualUnsigned(StackValue other)
      {
        if (other.IsContainer())
        {
          other = other.Unwrap();
        }
        if (other.IsInt64())
        {
          return Bits.UInt64Value <= ((LongValue)other)
            .Bits
            .UInt64Value;
        }
        throw new InvalidStackException();
      }

      /// <summary>
      /// Same pattern as the other comparisons: this method uses the signed view, and its Unsigned
      /// twin below reads UInt64Value.
      /// </summary>
      public override bool IsLessThan(StackValue other)
      {
        if (other.IsContainer())
        {
          other = other.Unwrap();
        }
        if (other.IsInt64())
        {
          return Bits.Int64Value < ((LongValue)other)
            .Bits
            .Int64Value;
        }
        throw new InvalidStackException();
      }

      public override bool IsLessThanUnsigned(StackValue other)
      {
        if (other.IsContainer())
        {
          other = other.Unwrap();
        }
        if (other.IsInt64())
        {
          return Bits.UInt64Value < ((LongValue)other)
            .Bits
            .UInt64Value;
        }
        throw new InvalidStackException();
      }
    }
  }
}
