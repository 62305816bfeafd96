/*
 * Compares interpreted and native runs of samples that work through storage. They cover locals,
 * array elements and fields reached by address, and calls with strings, enums and boxes. They also
 * cover structs changed in place, object identity, argument type checks, by-ref write-back and raw
 * native memory. Run forwards to NumberTests.Run with this class as the place to look up samples.
 * Where a sample changes its arguments, the native and interpreted runs get separate but equal
 * inputs, and the test compares those inputs afterwards as well.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using IlRuntime;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// Addresses, arrays, fields, calls and objects: each sample runs natively and through
    /// ILInterpreter.Invoke, and the two must agree.
    /// </summary>
    public class StorageTests
    {
        private static object Run(string name, params object[] arguments)
        {
            return NumberTests.Run(typeof(StorageTests), name, arguments);
        }

        private static int LocalAddress(int a)
        {
            int x = a;
            ref int r = ref x;
            // For a = 7 the write through r makes x 22.
            r = r * 3 + 1;
            return x;
        }

        [Fact]
        public void ALocalIsWrittenThroughItsAddress()
        {
            Assert.Equal(LocalAddress(7), Run(nameof(LocalAddress), 7));
        }

        private static long Arrays(int n)
        {
            int[] squares = new int[n];
            for (int i = 0; i < squares.Length; i++)
            {
                squares[i] = i * i;
            }
            ref int second = ref squares[1];
            second += 100;
            byte[] bytes = new byte[2];
            bytes[0] = 7;
            bytes[1] = (byte)n;
            // For n = 6 the squares sum to 55 and the write through second raises that to 155. The
            // bytes add 7 + 6, giving 168.
            long sum = bytes[0] + bytes[1];
            foreach (int square in squares)
            {
                sum += square;
            }
            return sum;
        }

        [Fact]
        public void AnArrayIsFilledThroughElementsAndAnElementAddressAndSummed()
        {
            Assert.Equal(Arrays(6), Run(nameof(Arrays), 6));
        }

        private class Counter
        {
            public int Count;
            public bool Seen;
            public static long Total;
        }

        private static long Fields(Counter counter, int step)
        {
            counter.Count += step;
            counter.Seen = true;
            ref int count = ref counter.Count;
            count *= 2;
            // Total is static and so shared by the native and interpreted runs; setting it first
            // keeps the native run's leftover out of the interpreted result.
            Counter.Total = 40;
            ref long total = ref Counter.Total;
            total += counter.Count;
            // With Count starting at 1 and step 5, Count becomes 6 then 12, Total becomes 52, and
            // the result is 1052.
            return Counter.Total + (counter.Seen ? 1000 : 0);
        }

        [Fact]
        public void InstanceAndStaticFieldsAreReadAndWrittenAlsoThroughTheirAddresses()
        {
            Counter native = new Counter { Count = 1 };
            Counter interpreted = new Counter { Count = 1 };
            long expected = Fields(native, 5);
            Assert.Equal(expected, Run(nameof(Fields), interpreted, 5));
            // Beyond the return value, the write made through the field's address must reach the
            // caller's object.
            Assert.Equal(native.Count, interpreted.Count);
            Assert.True(interpreted.Seen);
        }

        private static DayOfWeek Next(DayOfWeek day) => (DayOfWeek)(((int)day + 1) % 7);

        private static string Calls(string name, int day)
        {
            StringBuilder text = new StringBuilder("Hi ");
            text.Append(name.ToUpperInvariant()).Append(' ').Append(day);
            string missing = null;
            if (missing == null && !string.IsNullOrEmpty(name))
            {
                object next = Next((DayOfWeek)day);
                text.Append(", ").Append(next);
            }
            object boxed = name.Length;
            int parsed;
            int.TryParse("12", out parsed);
            // For Calls("ada", 2) the text is "Hi ADA 2, Wednesday 15": Next turns 2 into
            // Wednesday, and the boxed length 3 plus the parsed 12 gives 15.
            return text.Append(' ').Append((int)boxed + parsed).ToString();
        }

        [Fact]
        public void CallsTakeAndReturnStringsNullsEnumsAndBoxedValues()
        {
            Assert.Equal(Calls("ada", 2), Run(nameof(Calls), "ada", 2));
            // (6 + 1) % 7 wraps Saturday round to Sunday.
            Assert.Equal(Next(DayOfWeek.Saturday), Run(nameof(Next), DayOfWeek.Saturday));
        }

        private struct Point
        {
            public int X, Y;

            public Point(int x, int y)
            {
                X = x;
                Y = y;
            }

            public void Move(int step)
            {
                X += step;
                Y -= step;
            }

            public int Sum() => X + Y;
        }

        private static int Structs(Point given, Point[] points)
        {
            Point built = new Point(10, 20);
            built.Move(3);
            Point copy = given;
            copy.Move(1);
            copy.X += 5;
            points[0].Move(1);
            points[1].X = 7;
            DateTime day = new DateTime(2024, 1, 1);
            // With given (1, 2), built ends at X 13 and copy at (7, 1) with sum 8. given.X stays
            // 1, points[0].X becomes 2 and points[1].X becomes 7. A change to given through copy
            // would show in the ones digit.
            return built.X * 100 + copy.Sum() * 10 + given.X + points[0].X * 1000 + points[1].X * 10000 + day.AddDays(40).Day * 100000;
        }

        [Fact]
        public void AValueTypeIsBuiltAndChangedAtItsAddressAndItsCopiesStayApart()
        {
            Point[] native = { new Point(1, 2), new Point(3, 4) };
            Point[] interpreted = { new Point(1, 2), new Point(3, 4) };
            Assert.Equal(Structs(new Point(1, 2), native), Run(nameof(Structs), new Point(1, 2), interpreted));
            // Point has no Equals of its own, so the arrays compare by default field-by-field
            // value equality, which checks that both element changes landed in place.
            Assert.Equal(native, interpreted);
        }

        private static int Identity(object a, object b, string s)
        {
            return (a == b ? 1 : 0) + (s == null ? 2 : 0) + (a != null ? 4 : 0);
        }

        [Fact]
        public void ObjectsCompareByIdentityAndAgainstNull()
        {
            object box = 5;
            // The same box twice is one reference, so a == b holds: 1 + 2 + 4 = 7.
            Assert.Equal(Identity(box, box, null), Run(nameof(Identity), box, box, null));
            // Each 5 is boxed separately, so a == b fails on identity despite equal values, giving
            // 4.
            Assert.Equal(Identity(5, 5, "s"), Run(nameof(Identity), 5, 5, "s"));
            Assert.Equal(Identity(null, box, null), Run(nameof(Identity), null, box, null));
        }

        [Fact]
        public void AnArgumentOfAnotherTypeThanItsParameterIsRefused()
        {
            // A long for an int parameter and a null for a value-type parameter must both raise
            // InvalidCastException from Invoke.
            Assert.Throws<InvalidCastException>(() => Run(nameof(LocalAddress), 7L));
            Assert.Throws<InvalidCastException>(() => Run(nameof(LocalAddress), new object[] { null }));
        }

        private static string Tokens()
        {
            int[] primes = { 2, 3, 5, 7, 11, 13 };
            // Returns "StorageTests13", the class name followed by the sixth prime.
            return typeof(StorageTests).Name + primes[5];
        }

        [Fact]
        public void TokensAreHandedToCallsAsHandles()
        {
            Assert.Equal(Tokens(), Run(nameof(Tokens)));
        }

        private static void Swap(ref int a, ref int b)
        {
            int t = a;
            a = b;
            b = t;
        }

        [Fact]
        public void ByRefParametersAreWrittenBackIntoTheArguments()
        {
            object[] arguments = { 3, 4 };
            Run(nameof(Swap), arguments);
            // Invoke writes the swapped values back into the same arguments array, as reflection's
            // own Invoke does for ref parameters.
            Assert.Equal(new object[] { 4, 3 }, arguments);
        }

        private static unsafe void Poke(nint address, int value)
        {
            *(int*)address = value;
            *((byte*)address + 4) = 7;
        }

        private static unsafe long Peek(nint address)
        {
            *(int*)address += 5;
            // Both buffers start with the bytes 1 to 16, so the byte at offset 9 is 10; the long
            // read covers the int raised by 5.
            return *(long*)address + *((byte*)address + 9) + *(short*)(address + 10);
        }

        [Fact]
        public void NativeMemoryIsWrittenAndReadThroughAPointer()
        {
            IntPtr memory = Marshal.AllocHGlobal(8);
            IntPtr native = Marshal.AllocHGlobal(16);
            IntPtr interpreted = Marshal.AllocHGlobal(16);
            try
            {
                // All eight bytes start at 0xFF, so the check on byte 5 proves the byte store at
                // offset 4 touched nothing beyond it.
                Marshal.WriteInt64(memory, -1L);
                Run(nameof(Poke), memory, 123456);
                Assert.Equal(123456, Marshal.ReadInt32(memory));
                Assert.Equal(7, Marshal.ReadByte(memory, 4));
                Assert.Equal(0xFF, Marshal.ReadByte(memory, 5));
                for (int i = 0; i < 16; i++)
                {
                    Marshal.WriteByte(native, i, (byte)(i + 1));
                    Marshal.WriteByte(interpreted, i, (byte)(i + 1));
                }
                Assert.Equal(Peek(native), Run(nameof(Peek), interpreted));
                // Equal first eight bytes show that the += 5 reached memory the same way in both
                // runs.
                Assert.Equal(Marshal.ReadInt64(native), Marshal.ReadInt64(interpreted));
            }
            finally
            {
                // Freed in finally, so a failed assert does not leak the unmanaged blocks.
                Marshal.FreeHGlobal(memory);
                Marshal.FreeHGlobal(native);
                Marshal.FreeHGlobal(interpreted);
            }
        }
    }
}
