// Replacement for MonoMod's IL cursor over Mono.Cecil instructions, carried by a Harmony transpiler.
using HarmonyLib;
using Mono.Cecil.Cil;
using System.Reflection;
using SRE = System.Reflection.Emit;

namespace MonoMod.Cil;

public enum MoveType { Before, After }

public class ILContext
{
    public delegate void Manipulator(ILContext il);

    internal static Dictionary<short, OpCode> CecilOpCodes = typeof(OpCodes).GetFields().Select(f => (OpCode)f.GetValue(null)).ToDictionary(o => o.Value);
    static Dictionary<short, SRE.OpCode> ReflectionOpCodes = typeof(SRE.OpCodes).GetFields().Select(f => (SRE.OpCode)f.GetValue(null)).ToDictionary(o => o.Value);

    public List<Instruction> Instrs = new();
    Dictionary<Instruction, CodeInstruction> originals = new();

    /// <summary>
    /// Built from the instruction list of a single Harmony transpiler call, while MonoMod's
    /// ILContext wraps a Cecil method body.
    /// </summary>
    internal ILContext(IEnumerable<CodeInstruction> instructions)
    {
        foreach (var code in instructions)
        {
            originals[Insert(Instrs.Count, CecilOpCodes[code.opcode.Value], code.operand)] = code;
        }
    }

    internal Instruction Insert(int index, OpCode opcode, object operand)
    {
        var instruction = Instruction.Create(OpCodes.Nop);
        instruction.OpCode = opcode;
        instruction.Operand = operand;
        Instrs.Insert(index, instruction);
        return instruction;
    }

    // Keeps the original instructions' labels and blocks.
    internal IEnumerable<CodeInstruction> ToCodeInstructions() => Instrs.Select(i =>
    {
        var code = originals.GetValueOrDefault(i) ?? new CodeInstruction(SRE.OpCodes.Nop);
        code.opcode = ReflectionOpCodes[i.OpCode.Value];
        code.operand = i.OpCode.OperandType == OperandType.InlineNone ? null : i.Operand;
        return code;
    });
}

public class ILCursor(ILContext context)
{
    public int Index { get; set; }
    public Instruction Next => context.Instrs.ElementAtOrDefault(Index);

    public bool TryGotoNext(MoveType moveType, params Func<Instruction, bool>[] predicates)
    {
        for (int i = Index; i + predicates.Length <= context.Instrs.Count; i++)
        {
            if (predicates.Select((match, j) => match(context.Instrs[i + j])).All(b => b))
            {
                Index = moveType == MoveType.After ? i + predicates.Length : i;
                return true;
            }
        }
        return false;
    }

    public void Emit(OpCode opcode) => context.Insert(Index++, opcode, null);

    public void EmitDelegate<T>(T cb) where T : Delegate
    {
        var call = CodeInstruction.CallClosure(cb);
        context.Insert(Index++, ILContext.CecilOpCodes[call.opcode.Value], call.operand);
    }
}

public static class ILPatternMatchingExt
{
    public static bool MatchLdfld<T>(this Instruction instr, string name) => Match<T>(instr, OpCodes.Ldfld, name);
    public static bool MatchCallvirt<T>(this Instruction instr, string name) => Match<T>(instr, OpCodes.Callvirt, name);

    static bool Match<T>(Instruction instr, OpCode opcode, string name) =>
        instr.OpCode == opcode && instr.Operand is MemberInfo member && member.DeclaringType == typeof(T) && member.Name == name;
}
