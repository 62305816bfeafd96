namespace IlRuntime
{
    internal partial class ILInterpreter
    {
        internal enum OpCode
        {
            Nop
        }

        /// <summary>
        /// A local of the method: its flag bits in mask 226 mark a slot that holds a value.
        /// </summary>
        internal class SlotDescriptor
        {
            internal byte Flags;
        }

        internal class MethodBody
        {
            internal SlotDescriptor[] LocalSlots;
        }

        internal class InstructionExecutor
        {
            internal MethodBody MethodBody;
            internal StackValue[] Outputs;
        }
    }
}
