/*
 * Covers int32, int64, float, double and native-int arithmetic, conversions and branches, plus one
 * instruction the interpreter rejects. Checked samples must throw the same OverflowException the
 * CLR does, and division by zero must throw DivideByZeroException. The shared Run helper finds a
 * sample by name through reflection and hands it to ILInterpreter.Invoke with no target object;
 * StorageTests reuses the overload that takes a type.
 */
using System;
using System.Reflection;
using IlRuntime;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// Each sample method runs natively and through ILInterpreter.Invoke; the two must agree.
    /// </summary>
    public class NumberTests
    {
        internal static object Run(Type type, string name, params object[] arguments)
        {
            // Only non-public static methods are found, which fits the private samples. A
            // misspelled name yields null, and an overloaded one would make GetMethod throw
            // AmbiguousMatchException.
            MethodInfo method = type.GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static);
            return ILInterpreter.Invoke(method, null, arguments);
        }

        private static object Run(string name, params object[] arguments)
        {
            return Run(typeof(NumberTests), name, arguments);
        }

        private static int Int32Ops(int a, int b)
        {
            uint u = (uint)a;
            // With a = -1234 and b = 57, a % b is -37 because it keeps the dividend's sign. u is
            // 4294966062, so the unsigned shift, divide and remainder work on a large positive
            // value.
            return (a + b) * (a - b) / b ^ a % b ^ (a & b) ^ (a | b) ^ a << 3 ^ a >> 1
                ^ (int)(u >> 1) ^ (int)(u / 3u) ^ (int)(u % 7u) ^ -a ^ ~b;
        }

        private static int AddChecked(int a, int b) => checked(a + b);
        private static uint AddCheckedUnsigned(uint a, uint b) => checked(a + b);
        private static int SubtractChecked(int a, int b) => checked(a - b);
        private static uint SubtractCheckedUnsigned(uint a, uint b) => checked(a - b);
        private static int MultiplyChecked(int a, int b) => checked(a * b);
        private static uint MultiplyCheckedUnsigned(uint a, uint b) => checked(a * b);
        private static int Divide(int a, int b) => a / b;

        [Fact]
        public void Int32OperatorsMatchTheClr()
        {
            Assert.Equal(Int32Ops(-1234, 57), Run(nameof(Int32Ops), -1234, 57));
        }

        [Fact]
        public void CheckedInt32FormsThrowOverflowAndDivisionByZeroThrows()
        {
            Assert.Equal(AddChecked(40, 2), Run(nameof(AddChecked), 40, 2));
            // int.MaxValue + 1 must throw rather than wrap to int.MinValue as the unchecked add
            // would.
            Assert.Throws<OverflowException>(() => Run(nameof(AddChecked), int.MaxValue, 1));
            Assert.Throws<OverflowException>(() => Run(nameof(AddCheckedUnsigned), uint.MaxValue, 1u));
            Assert.Throws<OverflowException>(() => Run(nameof(SubtractChecked), int.MinValue, 1));
            Assert.Throws<OverflowException>(() => Run(nameof(SubtractCheckedUnsigned), 0u, 1u));
            Assert.Throws<OverflowException>(() => Run(nameof(MultiplyChecked), int.MaxValue, -2));
            Assert.Throws<OverflowException>(() => Run(nameof(MultiplyCheckedUnsigned), uint.MaxValue, 2u));
            Assert.Throws<DivideByZeroException>(() => Run(nameof(Divide), 1, 0));
            // int.MinValue / -1 throws OverflowException even in an unchecked divide, since the
            // quotient 2147483648 does not fit an int.
            Assert.Throws<OverflowException>(() => Run(nameof(Divide), int.MinValue, -1));
        }

        private static long Int64Ops(long a, long b, int s)
        {
            ulong u = (ulong)a;
            // The shift count s is an int while a is a long, so these long shifts take a count of
            // another width.
            return (a + b) * (a - b) / b ^ a % b ^ (a & b) ^ (a | b) ^ a << s ^ a >> s
                ^ (long)(u >> s) ^ (long)(u / 3ul) ^ (long)(u % 7ul) ^ -a ^ ~b ^ checked(a + b);
        }

        [Fact]
        public void Int64OperatorsAndShiftsByAnInt32MatchTheClr()
        {
            Assert.Equal(Int64Ops(-123456789012L, 987654L, 5), Run(nameof(Int64Ops), -123456789012L, 987654L, 5));
            // long.MaxValue + 1 wraps silently in the unchecked terms; only the final checked(a +
            // b) term throws.
            Assert.Throws<OverflowException>(() => Run(nameof(Int64Ops), long.MaxValue, 1L, 1));
        }

        /// <summary>
        /// % on floats keeps the dividend's sign, e.g. -5.5f % 4f is -1.5f.
        /// </summary>
        private static float SingleOps(float a, float b) => (a + b) * (a - b) / b % 4f + -a;

        private static double DoubleOps(double a, double b) => (a + b) * (a - b) / b % 4.0 + -a;

        [Fact]
        public void FloatAndDoubleOperatorsMatchTheClr()
        {
            Assert.Equal(SingleOps(7.5f, -0.25f), Run(nameof(SingleOps), 7.5f, -0.25f));
            Assert.Equal(DoubleOps(1.1, 3.3), Run(nameof(DoubleOps), 1.1, 3.3));
        }

        private static unsafe nint NativeOps(nint a, nint b, int i)
        {
            nuint u = (nuint)a;
            byte* p = (byte*)a;
            int* q = (int*)b;
            // The pointers are never dereferenced, so -5000 and 17 only serve as numbers. Adding
            // to an int* scales by four: with b = 17 and i = 3, q + i is 29. i + p adds plain
            // bytes, giving -4997, and p - (byte*)q gives -5017.
            return (a + b) * (a - b) / b ^ a % b ^ (a & b) ^ (a | b) ^ a << 3 ^ a >> 2 ^ (nint)(u >> 1)
                ^ (nint)(u / 3) ^ (nint)(u % 5) ^ -a ^ ~b ^ checked(a + b) ^ (nint)(i + p) ^ (nint)(p - i)
                ^ (nint)(q + i) ^ (nint)(p - (byte*)q);
        }

        [Fact]
        public void NativeIntOperatorsWithNativeIntsAndInt32sMatchTheClr()
        {
            Assert.Equal(NativeOps(-5000, 17, 3), Run(nameof(NativeOps), (nint)(-5000), (nint)17, 3));
        }

        private static double Conversions(int i, long l, double d, uint u)
        {
            // With l = 5000000000, (uint)l and (int)l both keep the low 32 bits, 705032704.
            double sum = (sbyte)i + (byte)i + (short)i + (ushort)i + (char)i + (uint)i + (long)i;
            sum += (ulong)i + (ulong)l + (nuint)u + (double)u + (ulong)d;
            sum += (int)l + (uint)l + (nint)i + (long)d + (int)d + (byte)d;
            sum += (float)l;
            // The masks keep the checked narrowings of i in range, e.g. i & 0x7F never exceeds 127
            // for sbyte. The out-of-range cases are the Narrow samples below.
            sum += checked((sbyte)(i & 0x7F) + (byte)(i & 0xFF) + (short)i + (ushort)(i & 0xFFFF)
                + (uint)(i & 0x7FFF) + (int)u + (long)u + (int)(l >> 10) + (nint)l + (byte)u + (nint)u
                + (sbyte)u + (short)u + (ushort)u + (int)d + (long)d);
            sum += checked((ulong)(i & 0x7FFF) + (nuint)u + (ulong)d);
            return sum;
        }

        private static byte NarrowChecked(int i) => checked((byte)i);

        private static int NarrowCheckedUnsigned(uint u) => checked((int)u);

        [Fact]
        public void ConversionsMatchTheClrAndCheckedOnesThrow()
        {
            Assert.Equal(Conversions(100, 5000000000L, 123.75, 50u), Run(nameof(Conversions), 100, 5000000000L, 123.75, 50u));
            // 300 is above byte's 255 and -1 is below 0, so both must throw.
            Assert.Throws<OverflowException>(() => Run(nameof(NarrowChecked), 300));
            Assert.Throws<OverflowException>(() => Run(nameof(NarrowChecked), -1));
            Assert.Throws<OverflowException>(() => Run(nameof(NarrowCheckedUnsigned), uint.MaxValue));
        }

        private static int Branches(int n, uint u, double d)
        {
            int score = 0;
            for (int i = 0; i < n; i++)
            {
                if (i == 3) score += 1;
                if (i < 2) score += 16384;
                if (i != 4) score += 2;
                if (i > 5) score += 4;
                if (i >= 6) score += 8;
                if (i <= 7) score += 16;
                if ((uint)i < u) score += 32;
                if ((uint)i > u) score += 64;
                if ((uint)i <= u) score += 128;
                if ((uint)i >= u) score += 256;
                if (d < i) score += 512;
                if (d > i) score += 1024;
                if (d <= i) score += 2048;
                if (d >= i) score += 4096;
                if (i % 3 == 0 && u > 2) score += 8192;
            }
            bool below = n < 5, above = u > 9, unordered = !(d >= 0);
            // The three flags fit in the low three bits, below the score multiplied by eight, so
            // neither can disturb the other.
            return score * 8 + (below ? 4 : 0) + (above ? 2 : 0) + (unordered ? 1 : 0);
        }

        [Fact]
        public void LoopsAndConditionsTakeTheClrsBranches()
        {
            // Here d = 4.5 is ordered, and n = 12 and u = 7 set no flag, so the low bits are 0.
            Assert.Equal(Branches(12, 7u, 4.5), Run(nameof(Branches), 12, 7u, 4.5));
            // NaN makes every ordered comparison false, so none of the d branches add. n = 3 and u
            // = 12 set all three flags: 4 + 2 + 1.
            Assert.Equal(Branches(3, 12u, double.NaN), Run(nameof(Branches), 3, 12u, double.NaN));
        }

        private static bool IsText(object value) => value is string;

        [Fact]
        public void AnInstructionTheInterpreterDoesNotRunFailsWithItsFrameText()
        {
            // The exception class is matched by its name and its message is compared exactly, so a
            // change to either breaks this test.
            Exception error = Assert.ThrowsAny<Exception>(() => Run(nameof(IsText), "text"));
            Assert.Equal("InterpreterException", error.GetType().Name);
            Assert.Equal("IsinstHSystem.String", error.Message);
        }
    }
}
