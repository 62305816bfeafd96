/*
 * Runs four small static methods natively and through ILInterpreter.Invoke, and prints both
 * results side by side. It then prints a loot snapshot's open time next to its container's later
 * value. Show finds each method by name with reflection, so each sample method must stay private
 * and static for the lookup to succeed.
 */
using System;
using System.Reflection;
using Game.Loot;
using IlRuntime;

namespace Example
{
    /// <summary>
    /// Runs a few sample methods through the interpreter on the numbers given on the command line
    /// (84 and 36 when none are given), each beside the same method run natively.
    /// </summary>
    internal static class Program
    {
        private static int Gcd(int a, int b)
        {
            // With 84 and 36: 84 % 36 = 12 gives (36, 12), then 36 % 12 = 0 gives (12, 0), so the
            // result is 12.
            while (b != 0)
            {
                int rest = a % b;
                a = b;
                b = rest;
            }
            return a;
        }

        private static long Cube(long x)
        {
            return x * x * x;
        }

        private static double Average(int a, int b)
        {
            return (a + b) / 2.0;
        }

        private static string Binary(int a)
        {
            // For 84 this gives 0b0000000001010100; a negative number already has 32 binary
            // digits, so PadLeft adds nothing to it.
            return "0b" + Convert.ToString(a, 2).PadLeft(16, '0');
        }

        private static void Show(string name, object native, params object[] arguments)
        {
            MethodInfo method = typeof(Program).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static);
            object interpreted = ILInterpreter.Invoke(method, null, arguments);
            Console.WriteLine($"{name}({string.Join(", ", arguments)}) = {interpreted} interpreted, {native} native");
        }

        private static void Main(string[] args)
        {
            int a = args.Length > 0 ? int.Parse(args[0]) : 84;
            int b = args.Length > 1 ? int.Parse(args[1]) : 36;
            Show(nameof(Gcd), Gcd(a, b), a, b);
            Show(nameof(Cube), Cube(a), (long)a);
            Show(nameof(Average), Average(a, b), a, b);
            Show(nameof(Binary), Binary(a), a);

            LootContainer container = new LootContainer { openTime = 12.5f };
            LootContainerSnapshot snapshot = new LootContainerSnapshot(container);
            container.openTime = 30f;
            Console.WriteLine($"Loot snapshot open time {snapshot.OpenTime}, container's now {container.openTime}");
        }
    }
}
