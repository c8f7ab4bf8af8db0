/*
 * Transpiles MenuSelectionBox.Update and ClickColorAnimate so that each read of the
 * colorIdleDefault or colorMovingDefault static field passes through Map, which returns the
 * theme's selection accent while VisualTheme is enabled.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using HarmonyLib;
using UnityEngine;

namespace BribeZa.Visuals;

[HarmonyPatch]
static class SelectionPurplePatch
{
    static IEnumerable<MethodBase> TargetMethods()
    {
        yield return AccessTools.Method(typeof(MenuSelectionBox), "Update");
        yield return AccessTools.Method(typeof(MenuSelectionBox), "ClickColorAnimate");
    }

    static Color Map(Color authored) => VisualTheme.Enabled ? ThemePalette.SelectionAccent(authored) : authored;

    static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
    {
        foreach (var code in instructions)
        {
            // The call is emitted right after the original load, so Map takes the loaded colour
            // and leaves its result in the same place on the stack.
            yield return code;
            if (code.opcode == OpCodes.Ldsfld && code.operand is FieldInfo field &&
                field.DeclaringType == typeof(MenuSelectionBox) &&
                (field.Name == "colorIdleDefault" || field.Name == "colorMovingDefault"))
                yield return new(OpCodes.Call, AccessTools.Method(typeof(SelectionPurplePatch), nameof(Map)));
        }
    }
}
