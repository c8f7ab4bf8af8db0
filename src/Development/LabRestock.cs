/*
 * Keeps a list of slots, each holding a prefab, a home pose and the live objects spawned for it.
 * Update polls the slots at most twice a second while a generated map is running and no restart is
 * underway. For each slot past its grace time whose objects count as spent, it spawns a
 * replacement through LabSession, rebinds the slot to it and charges its batteries a frame later.
 * AdoptWalkies can then widen a slot so that its spawned radios, not the box, decide when it is
 * spent.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;

namespace BribeZa.Development
{
    /// <summary>
    ///     Keeps registered samples stocked. Each slot remembers where its
    ///     sample was placed; when the sample is destroyed, drained after
    ///     having had charge, used up or dead, a fresh one is spawned at the
    ///     same spot and fully charged.
    /// </summary>
    internal sealed class LabRestock : MonoBehaviour
    {
        /// <summary>
        /// Reads RunManager's private restarting flag, so Update can skip respawning while a
        /// restart is in progress.
        /// </summary>
        private static readonly AccessTools.FieldRef<RunManager, bool> Restarting =
            AccessTools.FieldRefAccess<RunManager, bool>("restarting");

        private readonly List<Slot> slots = [];

        /// <summary>
        /// Earliest Time.time for the next poll of all slots.
        /// </summary>
        private float nextCheck;

        /// <summary>
        /// Counts only successful respawns; failed spawns are not counted.
        /// </summary>
        internal int ReplacementCount { get; private set; }

        internal void Clear()
        {
            slots.Clear();
        }

        internal bool Tracks(GameObject obj)
        {
            return slots.Any(x => x.Current == obj);
        }

        /// <summary>
        /// Does nothing when the box is not tracked or no radios are given, so the slot keeps
        /// watching the box itself.
        /// </summary>
        internal void AdoptWalkies(GameObject box, GameObject[] radios)
        {
            Slot slot = slots.FirstOrDefault(x => x.Current == box);
            if (slot == null || radios.Length == 0)
                return;
            // Current stays the box, so Tracks still matches it, while Spent now looks only at the
            // radios.
            slot.BindMembers(radios);
            foreach (GameObject r in radios)
                LabSession.Instance.Spawned.Add(r);
        }

        internal void Register(GameObject obj, PrefabRef prefab, Vector3 home, Quaternion rotation)
        {
            Slot slot = new()
            {
                Prefab = prefab,
                Home = home,
                Rotation = rotation
            };
            slot.Bind(obj);
            slots.Add(slot);
        }

        private void Update()
        {
            LabSession session = LabSession.Instance;
            if (!LabSession.InMap || !LevelGenerator.Instance.Generated ||
                session.Busy || Restarting(RunManager.instance) || Time.time < nextCheck)
                return;
            // Throttles polling: a poll at 10.0 blocks the next one until 10.5.
            nextCheck = Time.time + 0.5f;
            foreach (Slot slot in slots)
            {
                // ReadyAt gives each newly bound object one second before it can be judged spent.
                if (Time.time < slot.ReadyAt || !slot.Spent())
                    continue;
                GameObject fresh = session.SpawnSample(slot.Prefab, slot.Home, slot.Rotation, false);
                // A failed spawn leaves the old binding in place and retries after five seconds
                // instead of every poll.
                if (!fresh)
                {
                    slot.ReadyAt = Time.time + 5f;
                    continue;
                }

                slot.Bind(fresh);
                StartCoroutine(ChargeFresh(slot.Batteries));
                ReplacementCount++;
            }

            // Prunes destroyed objects from the session list, including members this loop has just
            // replaced.
            session.Spawned.RemoveAll(x => !x);
        }

        // Waits one frame after spawning, then fills every battery.
        private static IEnumerator ChargeFresh(ItemBattery[] batteries)
        {
            // Waits a frame before charging the batteries.
            yield return null;
            foreach (ItemBattery battery in batteries)
                if (battery)
                    battery.SetBatteryLife(100);
        }

        private sealed class Slot
        {
            internal PrefabRef Prefab;

            internal Vector3 Home;

            internal Quaternion Rotation;

            internal GameObject Current;

            internal GameObject[] Members;

            internal bool[] Charged;

            internal ItemBattery[] Batteries;

            internal ItemMelee[] Melees;

            internal PhysGrabObject[] Bodies;

            internal float ReadyAt;

            internal void Bind(GameObject obj)
            {
                Current = obj;
                BindMembers([obj]);
            }

            internal void BindMembers(GameObject[] members)
            {
                Members = members;
                // Unity's implicit bool drops members that lack the component, so these arrays can
                // be shorter than Members.
                Batteries = members.Select(x => x.GetComponent<ItemBattery>()).Where(x => x).ToArray();
                Melees = members.Select(x => x.GetComponent<ItemMelee>()).Where(x => x).ToArray();
                Bodies = members.Select(x => x.GetComponent<PhysGrabObject>()).Where(x => x).ToArray();
                // Charged lines up with Batteries by index; a battery bound at 0 is not spent
                // until it has held some charge.
                Charged = Batteries.Select(x => x.batteryLife > 0f).ToArray();
                ReadyAt = Time.time + 1f;
            }

            internal bool Spent()
            {
                // Any destroyed member marks the whole slot spent, which also covers a battery
                // whose object is gone.
                foreach (GameObject m in Members)
                    if (!m)
                        return true;
                for (int i = 0; i < Batteries.Length; i++)
                {
                    ItemBattery battery = Batteries[i];
                    if (!battery)
                        continue;
                    if (battery.batteryLife > 0f)
                        Charged[i] = true;
                    // An empty battery only counts once it has had charge.
                    else if (Charged[i])
                        return true;
                }

                foreach (ItemMelee melee in Melees)
                    if (melee && melee.currentState == ItemMelee.State.Used)
                        return true;
                foreach (PhysGrabObject body in Bodies)
                    if (body && body.dead)
                        return true;
                return false;
            }
        }
    }
}
