/*
 * Patches the truck screen's nickname update. The prefix swaps the incoming name for a fixed one,
 * and the transpiler rewrites two string literals so the text between them sits inside a link tag.
 * The postfix then binds the text mesh for RainbowTextTheme.
 */
using System.Collections.Generic;
using System.Reflection.Emit;
using HarmonyLib;

namespace BribeZa.Visuals
{
    [HarmonyPatch(typeof(TruckScreenText), "UpdateTaxmanNickname")]
    internal static class TruckSenderTheme
    {
        private static void Prefix(ref string newName) => newName = "RYDAR";

        private static void Postfix(TruckScreenText __instance) =>
            RainbowTextTheme.BindTruckSender(__instance.textMesh);

        private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            foreach (var instruction in instructions)
            {
                if (instruction.opcode == OpCodes.Ldstr && instruction.operand is string text)
                {
                    if (text == "\n\n<color=#4d0000ff><b>")
                        instruction.operand = text + "<link=\"" + RainbowTextTheme.TruckSenderLink + "\">";
                    else if (text == ":</b></color>\n")
                        instruction.operand = ":</link></b></color>\n";
                }
                yield return instruction;
            }
        }
    }
}
