/*
 * Runs a scripted in-game check of the Copper Golem replacement on the valuable-throwing enemy and
 * records named pass/fail results and screenshots. Run is the coroutine entry point. It saves
 * config values, picks an output directory, and then drives Body and every nested check coroutine
 * that Body yields by hand, turning any thrown exception into a failed result. Body spawns the
 * enemy, pins its physics, and steps it through idle, walk, freeze, pickup, throw, audio, health
 * staging, hurt flashes and death, then repeats native acquisition on a second spawn. Check
 * appends to the shared Results list that Run writes as results.json, and Capture writes PNGs into
 * the shared output directory, which Run must set first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.SceneManagement;
using BribeZa.Visuals;

namespace BribeZa.Development;

internal static class LabCopperGolemCheck
{
	/// <summary>
	/// Anonymous name/pass/detail records in call order. Run clears the list at its start and
	/// serializes it in its finally block.
	/// </summary>
	private static readonly List<object> Results = [];

	/// <summary>
	/// Directory for results.json and the captures. Capture reads it, so it only holds a usable
	/// path after Run has assigned it.
	/// </summary>
	private static string output = "";

	/// <summary>
	/// Records one result and logs it at once, so the log keeps every result even if results.json
	/// is never written. Json.NET serializes a null detail as null.
	/// </summary>
	private static void Check(string name, bool pass, object detail = null)
	{
		Results.Add(new { name, pass, detail });
		Plugin.Instance.InfoLog("GOLEM CHECK " + name + ": " + pass + "; " + JsonConvert.SerializeObject(detail));
	}

	internal static IEnumerator Run(LabSession session)
	{
		var plugin = Plugin.Instance;
		bool save = plugin.Config.SaveOnConfigSet;
		bool original = plugin.CopperGolemRugrat.Value;
		bool effects = plugin.Effects.Value;
		plugin.Config.SaveOnConfigSet = false;
		// Slicing from index 19 drops the 19-character prefix, so --vbr-golem-output=results
		// yields results. Without that argument, output goes to golem-check under the mod
		// directory.
		output = Environment.GetCommandLineArgs().FirstOrDefault(x => x.StartsWith("--vbr-golem-output="))?[19..]
			?? Path.Combine(plugin.ModDirectory, "golem-check");
		Directory.CreateDirectory(output);
		Results.Clear();

		// Stack of live enumerators. The top one is stepped each frame. A yielded IEnumerator is
		// pushed so it runs to completion before its parent resumes, and a finished one is popped.
		var body = new Stack<IEnumerator>(new[] { Body(session) });
		try
		{
			// MoveNext is driven by hand because C# forbids yield inside a try that has a catch.
			// Nested checks that Body yields are driven here too. An exception thrown by Body or
			// one of them becomes a failed "fixture exception" check, and the finally still
			// restores config and writes results.
			while (true)
			{
				bool advanced;
				try { advanced = body.Peek().MoveNext(); }
				catch (Exception error)
				{
					Check("fixture exception", false, error.ToString());
					break;
				}

				// When the innermost enumerator ends, its parent resumes in the same frame without
				// yielding. An empty stack means Body has finished.
				if (!advanced) { body.Pop(); if (body.Count == 0) break; continue; }
				if (body.Peek().Current is IEnumerator nested) { body.Push(nested); continue; }
				// Any other yielded value, such as null, WaitForSeconds or WaitForEndOfFrame, is
				// handed to Unity unchanged, so waits inside nested checks keep their meaning.
				yield return body.Peek().Current;
			}
		}
		finally
		{
			// Runs after normal completion and after a caught exception, so both toggles and the
			// save flag are back to their prior values before the results file is written.
			plugin.CopperGolemRugrat.Value = original;
			plugin.Effects.Value = effects;
			plugin.Config.SaveOnConfigSet = save;
			File.WriteAllText(Path.Combine(output, "results.json"), JsonConvert.SerializeObject(Results, Formatting.Indented));
		}

		// Leaves the lab and waits up to 45 seconds of real time, which timeScale does not affect,
		// for the main menu before quitting. The log records whether the menu was reached.
		session.ClearEnemies();
		session.Exit();
		float deadline = Time.realtimeSinceStartup + 45f;
		while (!LabSession.AtMainMenu && Time.realtimeSinceStartup < deadline) yield return null;
		Plugin.Instance.InfoLog("GOLEM CHECK complete; returned=" + LabSession.AtMainMenu);
		Application.Quit();
	}

	private static IEnumerator Body(LabSession session)
	{
		// First throws if no enemy with this name exists, and Run reports that as a fixture
		// exception.
		var sample = session.Enemies.First(x => x.name == "Enemy - Valuable Thrower");
		yield return session.SpawnEnemy(sample);
		yield return new WaitForSeconds(2f);
		var owner = UnityEngine.Object.FindObjectOfType<EnemyValuableThrowerAnim>();
		var binding = owner.GetComponent<RugratAppearance>();
		// Throwing here ends Body, so none of the later checks are recorded when the replacement
		// did not attach.
		if (!binding || !binding.Replacement) throw new InvalidOperationException("Copper Golem failed to bind.");
		var animator = owner.GetComponent<Animator>();
		var controller = owner.controller;
		var physical = owner.followTarget.GetComponent<EnemyRigidbody>();
		var body = physical.GetComponent<Rigidbody>();
		// Disabling the controller and the enemy physics and making the body kinematic pins the
		// enemy in place, so later state, animation and velocity changes come only from this
		// script.
		controller.enabled = false;
		physical.enabled = false;
		body.isKinematic = true;
		body.position = session.Map.Rooms[4].Center + Vector3.up * 0.52f;
		body.rotation = Quaternion.identity;
		// The private velocity field is written by reflection: zero here for idle, and forward
		// during the walk check below.
		FieldInfo velocity = AccessTools.Field(typeof(EnemyRigidbody), "velocity");
		velocity.SetValue(physical, Vector3.zero);
		var renderers = owner.transform.Find("Mesh").GetComponentsInChildren<MeshRenderer>(true);
		var collider = physical.GetComponentInChildren<CapsuleCollider>();
		// Collider size, the pickup anchor and the anchor's parent are recorded now so the check
		// after the throw passes can confirm none of them changed.
		float height = collider.height, radius = collider.radius;
		Transform anchor = controller.pickupTarget, parent = anchor.parent;
		Plugin.Instance.CopperGolemRugrat.Value = true;
		Plugin.Instance.Effects.Value = true;
		controller.currentState = EnemyValuableThrower.State.Idle;
		animator.Play("Idle", 0, 0f);
		yield return null;
		Check("model bound", binding.Showing, new { renderers = renderers.Length, position = binding.Replacement.transform.position.ToString() });
		Check("native animator alive", animator.enabled && !animator.applyRootMotion);
		Check("native character suppressed", renderers.All(x => x.forceRenderingOff));
		// Passes only when the golem audio reports ready with exactly 26 clips loaded. The loaded
		// count is the detail.
		Check("audio decoded", global::BribeZa.Audio.CopperGolemAudio.Ready && global::BribeZa.Audio.CopperGolemAudio.LoadedCount == 26, global::BribeZa.Audio.CopperGolemAudio.LoadedCount);
		Capture(owner, "idle", 0f);
		// The idle arm rotation is the baseline. After one frame of Move at 30% with forward
		// velocity, the arm must differ from it by more than 1 degree.
		Quaternion originalArm = binding.Rig.RightArm.localRotation;
		velocity.SetValue(physical, owner.transform.forward);
		animator.Play("Move", 0, .30f);
		yield return null;
		Check("original walking curves", Quaternion.Angle(originalArm, binding.Rig.RightArm.localRotation) > 1f);
		Capture(owner, "walk", 0f);
		velocity.SetValue(physical, Vector3.zero);
		animator.Play("Idle", 0, 0f);
		yield return null;

		// Sets the private next-spin time to 0.1 s past the current age so an idle head spin
		// starts almost at once. After 1.4 s the head must be turned more than 20 degrees from
		// rest.
		AccessTools.Field(typeof(RugratAppearance), "nextIdleSpin").SetValue(binding, (float)AccessTools.Field(typeof(RugratAppearance), "age").GetValue(binding) + .10f);
		yield return new WaitForSeconds(1.4f);
		Check("idle head spin", Quaternion.Angle(Quaternion.identity, binding.Rig.Head.localRotation) > 20f);
		FieldInfo frozen = AccessTools.Field(typeof(EnemyRigidbody), "frozen");
		// Freezing the enemy rigidbody through its private field must stop the rig. After 0.2 s,
		// both the head rotation (within 0.01 degree) and the age counter must equal the values
		// read at end of frame.
		frozen.SetValue(physical, true);
		yield return new WaitForEndOfFrame();
		Quaternion rotation = binding.Rig.Head.localRotation;
		float age = (float)AccessTools.Field(typeof(RugratAppearance), "age").GetValue(binding);
		yield return new WaitForSeconds(.20f);
		Check("freeze pauses animation", Quaternion.Angle(rotation, binding.Rig.Head.localRotation) < .01f && (float)AccessTools.Field(typeof(RugratAppearance), "age").GetValue(binding) == age);
		frozen.SetValue(physical, false);
		// After unfreezing, 2.4 s is allowed for the spin to finish and the head to return within
		// 0.1 degree of rest.
		yield return new WaitForSeconds(2.4f);
		Check("idle spin returns", Quaternion.Angle(Quaternion.identity, binding.Rig.Head.localRotation) < .1f);
		FieldInfo timer = AccessTools.Field(typeof(EnemyValuableThrower), "stateTimer");
		FieldInfo valuableRef = AccessTools.Field(typeof(EnemyValuableThrower), "valuableTarget");
		AccessTools.Field(typeof(EnemyValuableThrower), "playerTarget").SetValue(controller, PlayerAvatar.instance);
		// Takes the first spawned object that is still alive and has both PhysGrabObject and
		// ValuableObject.
		var valuable = session.Spawned.Select(x => x ? x.GetComponent<PhysGrabObject>() : null).First(x => x && x.GetComponent<ValuableObject>() && !x.dead);
		if (valuable == null) throw new InvalidOperationException("No native valuable fixture.");
		float throwA = 0f, throwB = 0f;
		// Pass 0 runs with the replacement off and pass 1 with it on, so the native release time
		// throwA is the reference for throwB.
		bool[] order = [false, true];
		for (int pass = 0; pass < order.Length; pass++)
		{
			bool effect = order[pass];
			Plugin.Instance.CopperGolemRugrat.Value = effect;
			yield return null;
			Check(effect ? "toggle reapplied" : "native restored", effect ? renderers.All(x => x.forceRenderingOff) : renderers.All(x => !x.forceRenderingOff));
			controller.currentState = EnemyValuableThrower.State.PickupStart;
			// The state timer starts at 999 and must read exactly 0 after 0.7 s of Pickup Intro.
			timer.SetValue(controller, 999f);
			animator.Play("Pickup Intro", 0, 0f);
			yield return new WaitForSeconds(.7f);
			Check("pickup event advances " + effect, (float)timer.GetValue(controller) == 0f);
			controller.currentState = EnemyValuableThrower.State.PickupIdle;
			animator.Play("Pickup Idle", 0, .2f);
			yield return null;
			// The valuable is placed at the pickup anchor, made non-kinematic and at rest, then
			// assigned as the controller's target. Pickup Outro then plays in ThrownItemWait.
			valuable.transform.position = anchor.position;
			valuable.rb.isKinematic = false;
			valuable.rb.linearVelocity = Vector3.zero;
			valuableRef.SetValue(controller, valuable);
			controller.currentState = EnemyValuableThrower.State.ThrownItemWait;
			animator.Play("Pickup Outro", 0, 0f);
			// Polls each frame until the controller clears its valuable reference or 1.2 s pass.
			// The release must come within 0.5 s.
			float waitStart = Time.time;
			while (valuableRef.GetValue(controller) is not null && Time.time - waitStart < 1.2f) yield return null;
			float elapsed = Time.time - waitStart;
			if (effect) throwB = elapsed; else throwA = elapsed;
			Check("native throw releases " + effect, valuableRef.GetValue(controller) is null && elapsed < 0.5f, new { elapsed, speed = valuable.rb.linearVelocity.magnitude });
			// Parks the valuable, kinematic, 10 units above the arena so it stays out of the next
			// pass.
			valuable.rb.isKinematic = true;
			valuable.transform.position = session.Map.Arena + Vector3.up * 10f;
			if (effect) Capture(owner, "throw", 0f);
			yield return new WaitForSeconds(.7f);
		}
		// Release times with the replacement off and on must differ by less than 0.04 s. For
		// example, 0.30 and 0.33 pass, while 0.30 and 0.35 fail.
		Check("release timing unchanged", Mathf.Abs(throwA - throwB) < .04f, new { negative = throwA, positive = throwB });
		Check("physics and anchor unchanged", collider.height == height && collider.radius == radius && ReferenceEquals(controller.pickupTarget, anchor) && ReferenceEquals(anchor.parent, parent));
		// Yielding the enumerator makes Run push it, so the whole carry-pose sweep finishes before
		// Body continues.
		yield return CarryPoseCheck(owner);
		var prefab = session.Valuables.First(x => x.PrefabName.IndexOf("Gem Box", StringComparison.OrdinalIgnoreCase) >= 0);
		// If this sample does not spawn, the two carry captures are skipped and no result is
		// recorded for them.
		GameObject carried = session.SpawnSample(prefab, anchor.position, Quaternion.identity, false);
		yield return null;
		if (carried)
		{
			var carriedBody = carried.GetComponent<PhysGrabObject>();
			// Kept indestructible for a short time and kinematic, with both the transform and the
			// rigidbody placed at the anchor, so it stays in the hand for both end-of-frame
			// captures.
			carriedBody.OverrideIndestructible(2f);
			carriedBody.rb.isKinematic = true;
			carriedBody.transform.position = anchor.position;
			carriedBody.rb.position = anchor.position;
			yield return new WaitForEndOfFrame();
			Capture(owner, "carry", 0f);
			Capture(owner, "carry-side", 90f);
			UnityEngine.Object.Destroy(carried);
		}

		var sound = owner.noticeSound.Play(owner.transform.position);
		// With effects on, the notice sound must play a clip owned by the golem audio at pitch 1.
		// The detail records the clip, pitch and mixer group, or null if nothing played.
		Check("scoped native audio", sound && global::BribeZa.Audio.CopperGolemAudio.IsOwned(sound.clip) && Mathf.Abs(sound.pitch - 1f) < .001f, sound ? new { clip = sound.clip.name, sound.pitch, group = sound.outputAudioMixerGroup?.name } : null);
		// With effects off, the notice sound must use a clip the golem audio does not own, and
		// hurt and death gain must be 1. With effects on again, hurt must be 2.5 and death 3,
		// while footstep and notice stay at 1.
		Plugin.Instance.Effects.Value = false;
		var ordinary = owner.noticeSound.Play(owner.transform.position);
		Check("effects off restores audio", ordinary && !global::BribeZa.Audio.CopperGolemAudio.IsOwned(ordinary.clip));
		Check("effects off restores damage gain", Audio.CopperGolemAudio.PlaybackGain(owner.hurtSound) == 1f && Audio.CopperGolemAudio.PlaybackGain(owner.deathSound) == 1f);
		Plugin.Instance.Effects.Value = true;
		Check("damage gain scoped to damage owners",
			Audio.CopperGolemAudio.PlaybackGain(owner.hurtSound) == 2.5f
			&& Audio.CopperGolemAudio.PlaybackGain(owner.deathSound) == 3f
			&& Audio.CopperGolemAudio.PlaybackGain(owner.footstepSound) == 1f
			&& Audio.CopperGolemAudio.PlaybackGain(owner.noticeSound) == 1f);

		var health = controller.GetComponent<EnemyHealth>();
		// Runs the health stage sweep, which ends by running the repeated flash check, before the
		// hurt and death steps below.
		yield return HealthStageCheck(owner);

		// One point of damage must enable a hurt overlay within the frame. After 0.6 s, every
		// overlay must be off again.
		health.Hurt(1, Vector3.forward);
		yield return null;
		yield return new WaitForEndOfFrame();
		Check("hurt overlay", binding.Replacement.GetComponentsInChildren<MeshRenderer>().Any(x => x.name == "Hurt overlay" && x.enabled));
		Capture(owner, "hurt", 0f);
		yield return new WaitForSeconds(.6f);
		Check("hurt clears", binding.Replacement.GetComponentsInChildren<MeshRenderer>().Where(x => x.name == "Hurt overlay").All(x => !x.enabled));

		animator.Play("Stun", 0, .2f);
		yield return null;
		var particles = owner.particleBits;
		var deathParticles = particles.GetComponent<ParticleSystemRenderer>();
		// Health must still be above 1 so that the next hit is the lethal one.
		Check("alive before lethal hit", owner.gameObject.activeInHierarchy && (int)AccessTools.Field(typeof(EnemyHealth), "healthCurrent").GetValue(health) > 1);
		bool lethalFlash = false;
		// The listener records state only while the death start event runs, and requires stage 3
		// with all six overlays showing. It is removed right after Hurt returns, so only an event
		// raised during that call can set the flag.
		UnityEngine.Events.UnityAction captureLethalFlash = () => lethalFlash = binding.Rig.Stage == 3 && HurtVisible(binding);
		health.onDeathStart.AddListener(captureLethalFlash);
		health.Hurt(10_000, Vector3.forward);
		health.onDeathStart.RemoveListener(captureLethalFlash);
		Check("lethal hit flashes immediately", lethalFlash, null);
		yield return new WaitForSeconds(.25f);
		// 0.25 s after death, the debris renderer must use the chip mesh. The detail records
		// particle, mesh and body state even when the check fails.
		Check("copper death debris persists", deathParticles && deathParticles.mesh && deathParticles.mesh.name == "VBR Copper Golem chip", new
		{
			alive = particles && particles.IsAlive(),
			mesh = deathParticles && deathParticles.mesh ? deathParticles.mesh.name : "missing",
			active = owner && owner.gameObject.activeInHierarchy
		});
		// Takes the first scene source whose clip is the regular death voice. Its gain is then
		// held to a 0.6 floor by CheckVoiceGain.
		var deathVoice = FindGolemVoice("regular/death");
		Check("native death plays Minecraft clip", deathVoice && Mathf.Abs(deathVoice.pitch - 1f) < .001f && deathVoice.outputAudioMixerGroup?.name == "Sound Effects", deathVoice ? deathVoice.clip.name : "missing");
		CheckVoiceGain("death source gain before native occlusion", deathVoice, 0.6f);
		Check("death debris uses oxidized skin", deathParticles && deathParticles.sharedMaterial.mainTexture.name == "VBR oxidized_copper_golem");
		yield return new WaitForSeconds(.8f);
		// After another 0.8 s, the voice must still be playing, more than 0.8 s into its clip,
		// while the body object is inactive.
		Check("death voice survives body despawn", deathVoice && deathVoice.isPlaying && owner && !owner.gameObject.activeInHierarchy && deathVoice.time > .8f, deathVoice ? new { deathVoice.time, length = deathVoice.clip.length } : null);
		// Turning the replacement off for two frames must restore a different debris mesh with a
		// mesh count of 4. The toggle is then turned back on for the second spawn.
		Plugin.Instance.CopperGolemRugrat.Value = false;
		yield return null;
		yield return null;
		Check("death debris restores", deathParticles && deathParticles.mesh && deathParticles.mesh.name != "VBR Copper Golem chip" && deathParticles.meshCount == 4, deathParticles ? deathParticles.meshCount : 0);
		Plugin.Instance.CopperGolemRugrat.Value = true;

		session.ClearEnemies();
		// A second enemy is spawned with the session's HalloweenEnemies flag set. It must bind and
		// start at stage 0.
		session.HalloweenEnemies = true;
		yield return session.SpawnEnemy(sample);
		yield return new WaitForSeconds(1.0f);
		var hunter = UnityEngine.Object.FindObjectOfType<EnemyValuableThrowerAnim>();
		Check("second spawn request binds", hunter && RugratAppearance.IsActive(hunter));
		Check("new spawn starts unoxidized", hunter && hunter.GetComponent<RugratAppearance>().Rig.Stage == 0);
		// Without a second enemy, Body ends here after the two failed checks above.
		if (!hunter) yield break;
		// The player is placed near the arena facing 180 degrees. A diamond valuable, excluding
		// display variants, is spawned 1.4 units forward of the arena, and a failed spawn aborts
		// Body.
		PlayerAvatar.instance.Spawn(session.Map.Arena + Vector3.right * 4f + Vector3.back * 3f, Quaternion.Euler(0f, 180f, 0f), false);
		var diamondPrefab = session.Valuables.First(x => x.PrefabName.IndexOf("Diamond", StringComparison.OrdinalIgnoreCase) >= 0 && x.PrefabName.IndexOf("Display", StringComparison.OrdinalIgnoreCase) < 0);
		GameObject item = session.SpawnSample(diamondPrefab, session.Map.Arena + Vector3.forward * 1.4f + Vector3.up * .3f, Quaternion.identity, false);
		if (!item) throw new InvalidOperationException("Native diamond fixture could not spawn.");
		yield return null;
		PhysGrabObject itemBody = item.GetComponent<PhysGrabObject>();
		itemBody.OverrideIndestructible(3f);
		yield return new WaitForSeconds(2f);
		// Counts colliders on the PhysGrabObject layer within 10 units of the player whose parents
		// include a ValuableObject.
		int visibleValuables = Physics.OverlapSphere(PlayerAvatar.instance.transform.position, 10f, LayerMask.GetMask("PhysGrabObject")).Count(x => x.GetComponentInParent<ValuableObject>());
		Check("native fixture has visible valuables", visibleValuables > 0 && itemBody, new
		{
			visibleValuables,
			fixture = diamondPrefab.PrefabName,
			itemBody = itemBody ? itemBody.transform.position.ToString() : "destroyed",
			player = PlayerAvatar.instance.transform.position.ToString()
		});
		AccessTools.Field(typeof(EnemyValuableThrower), "playerTarget").SetValue(hunter.controller, PlayerAvatar.instance);
		var updateState = AccessTools.Method(typeof(EnemyValuableThrower), "UpdateState");
		// Invokes the private UpdateState with Acquire to start the native acquisition path on the
		// new enemy.
		updateState.Invoke(hunter.controller, [EnemyValuableThrower.State.Acquire]);
		bool sawAcquire = false, sawHold = false, sawThrow = false, captured = false;
		PhysGrabObject carriedItem = null;
		float stop = Time.time + 25f;
		var seenStates = new HashSet<string>();
		// Samples the state each frame for up to 25 s. Acquire counts once PickupStart is seen.
		// Hold counts on PickupIdle, with one capture and log line for the first held item. Throw
		// counts only after a hold, in ThrownItemWait with the target cleared. The loop also stops
		// if the enemy is destroyed.
		while (hunter && Time.time < stop && !sawThrow)
		{
			var state = hunter.controller.currentState;
			seenStates.Add(state.ToString());
			sawAcquire |= state == EnemyValuableThrower.State.PickupStart;
			if (state == EnemyValuableThrower.State.PickupIdle)
			{
				sawHold = true;
				carriedItem = valuableRef.GetValue(hunter.controller) as PhysGrabObject;
				if (!captured && carriedItem)
				{
					captured = true;
					Capture(hunter, "native-carry", 0f);
					Plugin.Instance.InfoLog($"GOLEM HOLD anchor={hunter.transform.InverseTransformPoint(hunter.controller.pickupTarget.position)}; item={carriedItem.transform.position}; head={hunter.GetComponent<RugratAppearance>().Rig.Head.position}");
				}
			}
			sawThrow = sawHold && state == EnemyValuableThrower.State.ThrownItemWait && valuableRef.GetValue(hunter.controller) is null;
			yield return null;
		}
		Check("native acquisition carry throw", sawAcquire && sawHold && sawThrow, new { sawAcquire, sawHold, sawThrow, states = seenStates });
	}

	/// <summary>
	/// True only when exactly six hurt overlays exist under the replacement and all of them are
	/// enabled. Any other count returns false.
	/// </summary>
	private static bool HurtVisible(RugratAppearance binding)
	{
		MeshRenderer[] overlays = binding.Replacement.GetComponentsInChildren<MeshRenderer>()
			.Where(x => x.name == "Hurt overlay").ToArray();
		return overlays.Length == 6 && overlays.All(x => x.enabled);
	}

	/// <summary>
	/// A missing source fails at once. If a low-pass component is present, its private Volume field
	/// is the gain; otherwise the source volume is. The check passes when the source is unmuted,
	/// the gain lies in [minimum - 0.01, 1], and the source volume lies between 0.49 times the gain
	/// and the gain plus 0.01. For a gain of 0.6, that allows 0.294 to 0.61.
	/// </summary>
	private static void CheckVoiceGain(string name, AudioSource voice, float minimum)
	{
		if (!voice)
		{
			Check(name, false, "missing source");
			return;
		}
		AudioLowPassLogic proxy = voice.GetComponent<AudioLowPassLogic>();
		float gain = proxy ? (float)AccessTools.Field(typeof(AudioLowPassLogic), "Volume").GetValue(proxy) : voice.volume;
		Check(name, !voice.mute && gain >= minimum - .01f && gain <= 1f && voice.volume >= gain * .49f && voice.volume <= gain + .01f,
			new { gain, source = voice.volume, voice.minDistance, voice.maxDistance, voice.spatialBlend, voice.mute });
	}

	private static IEnumerator HealthStageCheck(EnemyValuableThrowerAnim owner)
	{
		var binding = owner.GetComponent<RugratAppearance>();
		var health = owner.controller.GetComponent<EnemyHealth>();
		var current = AccessTools.Field(typeof(EnemyHealth), "healthCurrent");
		// Fixed samples against a maximum of 100. Above 75 is stage 0, 51 to 75 is stage 1, 26 to
		// 50 is stage 2, and 25 or below is stage 3. Health above the maximum stays at stage 0.
		bool boundaries = CopperGolemHealth.StageForHealth(100, 100) == 0
			&& CopperGolemHealth.StageForHealth(76, 100) == 0
			&& CopperGolemHealth.StageForHealth(75, 100) == 1
			&& CopperGolemHealth.StageForHealth(51, 100) == 1
			&& CopperGolemHealth.StageForHealth(50, 100) == 2
			&& CopperGolemHealth.StageForHealth(26, 100) == 2
			&& CopperGolemHealth.StageForHealth(25, 100) == 3
			&& CopperGolemHealth.StageForHealth(0, 100) == 3
			&& CopperGolemHealth.StageForHealth(200, 100) == 0;
		Check("oxidation quarter boundaries", boundaries);

		// Respawning health and zeroing resistance make each hit subtract exactly its damage, so
		// the targets below are reached exactly.
		health.OnSpawn();
		health.OverrideDamageResistance(0f, 0f);
		int maximum = health.health;
		for (int stage = 0; stage < 4; stage++)
		{
			// For 100 health, the targets are 99, 75, 50 and 25, each the highest value in stages
			// 0 to 3. Damage is the gap from current health, and no hit is made when health is
			// already at or below the target.
			int target = stage == 0 ? maximum - 1 : maximum * (4 - stage) / 4;
			int damage = (int)current.GetValue(health) - target;
			if (damage > 0) health.Hurt(damage, Vector3.forward);
			yield return null;
			yield return new WaitForEndOfFrame();
			// Every rig part must carry this stage's skin prefixed with VBR, and the eyes must
			// carry the same name with _eyes appended.
			string skin = "VBR " + CopperGolemModel.Skins[stage];
			Check("health oxidation stage " + stage, binding.Rig.Stage == stage && binding.Rig.Parts.All(x => x.GetComponent<MeshRenderer>().sharedMaterial.mainTexture.name == skin), new
			{
				target,
				health = maximum,
				stage = binding.Rig.Stage
			});
			MeshRenderer eyes = binding.Rig.Head.Find("Minecraft eyes").GetComponent<MeshRenderer>();
			Check("paired eye texture stage " + stage, eyes.sharedMaterial.mainTexture.name == skin + "_eyes");
			AudioSource voice = FindGolemVoice("regular/hurt");
			Check("native hurt plays Minecraft clip " + stage, voice && Mathf.Abs(voice.pitch - 1f) < .001f && voice.outputAudioMixerGroup?.name == "Sound Effects", voice ? voice.clip.name : "missing");
			CheckVoiceGain("hurt source gain before native occlusion " + stage, voice, 0.5f);
			// All six overlays must use this stage's hurt material, drawn with Sprites/Default at
			// render queue 2990. After 0.6 s, all of them must be off.
			MeshRenderer[] overlays = binding.Replacement.GetComponentsInChildren<MeshRenderer>().Where(x => x.name == "Hurt overlay").ToArray();
			Check("hurt overlay matches oxidation " + stage, overlays.Length == 6 && overlays.All(x => x.enabled && x.sharedMaterial.name == skin + " Hurt"));
			Check("fullbright damage flash stage " + stage, overlays.All(x => x.sharedMaterial.shader.name == "Sprites/Default" && x.sharedMaterial.renderQueue == 2990));
			Capture(owner, "hurt-stage-" + stage, 0f);
			yield return new WaitForSeconds(.6f);
			Check("damage flash clears stage " + stage, overlays.All(x => !x.enabled));
			Capture(owner, "health-" + stage, 0f);
		}

		// With resistance 0.5, a 10-point hit must remove exactly 5. The stage must then follow
		// the lowered health, so 25 dropping to 20 must stay at stage 3.
		health.OverrideDamageResistance(.5f, 2f);
		int before = (int)current.GetValue(health);
		health.Hurt(10, Vector3.forward);
		yield return new WaitForEndOfFrame();
		Check("oxidation reads resisted native health", (int)current.GetValue(health) == before - 5 && binding.Rig.Stage == CopperGolemHealth.StageForHealth(before - 5, maximum));
		health.OverrideDamageResistance(0f, 0f);
		// A full heal must return the rig to stage 0 with the plain copper body texture.
		health.Heal(maximum);
		yield return new WaitForEndOfFrame();
		Check("healing restores copper skin", binding.Rig.Stage == 0 && binding.Rig.Body.GetComponent<MeshRenderer>().sharedMaterial.mainTexture.name == "VBR copper_golem");

		// The model is held in a static field, so it is read with a null instance. A second rig
		// attached under an inactive root and set to stage 3 must leave the bound rig at stage 0.
		var model = (CopperGolemModel)AccessTools.Field(typeof(RugratAppearance), "model").GetValue(null);
		GameObject fixtureRoot = new("VBR stage isolation fixture");
		fixtureRoot.SetActive(false);
		var fixture = model.Attach(fixtureRoot.transform, owner.gameObject.layer);
		fixture.SetStage(3);
		Check("oxidation isolated between rigs",
			binding.Rig.Stage == 0
			&& binding.Rig.Body.GetComponent<MeshRenderer>().sharedMaterial.mainTexture.name == "VBR copper_golem"
			&& fixture.Body.GetComponent<MeshRenderer>().sharedMaterial.mainTexture.name == "VBR oxidized_copper_golem");
		UnityEngine.Object.Destroy(fixtureRoot);

		// OnSpawn resets health the way a pooled enemy would. After 0.6 s, the rig must be back at
		// stage 0.
		health.OnSpawn();
		yield return new WaitForSeconds(.6f);
		Check("pooled health reset restores copper", binding.Rig.Stage == 0);
		yield return RepeatedFlashCheck(owner);
	}

	private static IEnumerator RepeatedFlashCheck(EnemyValuableThrowerAnim owner)
	{
		var binding = owner.GetComponent<RugratAppearance>();
		var health = owner.controller.GetComponent<EnemyHealth>();
		// Reads the private hurtUntil deadline. The first hit must set it 0.4 to 0.501 s ahead. A
		// second hit 0.3 s later must push it at least 0.25 s further.
		var deadline = AccessTools.Field(typeof(RugratAppearance), "hurtUntil");
		health.Hurt(1, Vector3.forward);
		yield return null;
		yield return new WaitForEndOfFrame();
		float first = (float)deadline.GetValue(binding);
		Check("half-second damage flash", HurtVisible(binding) && first - Time.time > .4f && first - Time.time <= .501f, first - Time.time);
		yield return new WaitForSeconds(.3f);
		health.Hurt(1, Vector3.forward);
		yield return null;
		yield return new WaitForEndOfFrame();
		float second = (float)deadline.GetValue(binding);
		Check("repeated damage restarts flash", HurtVisible(binding) && second - first >= .25f, second - first);
		// Mathf.Max keeps each wait non-negative if the deadline has already passed. At 0.05 s
		// past the first deadline the flash must still show, and at 0.05 s past the second it must
		// be gone.
		yield return new WaitForSeconds(Mathf.Max(0f, first - Time.time + .05f));
		yield return new WaitForEndOfFrame();
		Check("repeated flash survives first expiry", Time.time > first && Time.time < second && HurtVisible(binding));
		yield return new WaitForSeconds(Mathf.Max(0f, second - Time.time + .05f));
		yield return new WaitForEndOfFrame();
		Check("repeated flash clears", !HurtVisible(binding));
	}

	private static IEnumerator CarryPoseCheck(EnemyValuableThrowerAnim owner)
	{
		var binding = owner.GetComponent<RugratAppearance>();
		var animator = owner.GetComponent<Animator>();
		FieldInfo velocity = AccessTools.Field(typeof(EnemyRigidbody), "velocity");
		var physical = owner.followTarget.GetComponent<EnemyRigidbody>();
		// Disabling the animation component stops its own Update while poses are forced. The sweep
		// covers seven pickup states: ten normalized times from 0 to 0.9 for each, except Pickup
		// Outro, which gets four (0 to 0.3), for 64 poses in all.
		bool originalEnabled = owner.enabled;
		owner.enabled = false;
		bool clear = true, outward = true, rigid = true;
		var overlaps = new List<string>();
		int poses = 0;
		try
		{
			foreach (string state in new[] { "Pickup Idle", "Pickup Move", "Pickup Move Slow", "Pickup Jump", "Pickup Fall", "Pickup Land", "Pickup Outro" })
			{
				for (int frame = 0; frame < (state == "Pickup Outro" ? 4 : 10); frame++)
				{
				// Outro poses run in ThrownItemWait and the rest in PickupIdle. Only the two Move
				// states get forward velocity.
				owner.controller.currentState = state == "Pickup Outro" ? EnemyValuableThrower.State.ThrownItemWait : EnemyValuableThrower.State.PickupIdle;
				velocity.SetValue(physical, state.Contains("Move") ? Vector3.forward : Vector3.zero);
				animator.Play(state, 0, frame / 10f);
				yield return new WaitForEndOfFrame();
				var rig = binding.Rig;
				bool rightOverlaps = ArmOverlapsHead(rig, rig.RightArm, 1), leftOverlaps = ArmOverlapsHead(rig, rig.LeftArm, -1);
				if (rightOverlaps || leftOverlaps) overlaps.Add($"{state} at {frame / 10f}: head={rig.Head.localEulerAngles}, right={rig.RightArm.localEulerAngles}, left={rig.LeftArm.localEulerAngles}");
				clear &= !rightOverlaps && !leftOverlaps;
				// A point 1.5 out and 9 down in each arm's space must land more than 4 units out
				// on that arm's own side of the body.
				outward &= rig.Body.InverseTransformPoint(rig.RightArm.TransformPoint(new Vector3(1.5f, -9f, 0f))).x > 4f
					&& rig.Body.InverseTransformPoint(rig.LeftArm.TransformPoint(new Vector3(-1.5f, -9f, 0f))).x < -4f;
				// Any arm scale other than exactly one fails the rigid check for the whole sweep.
				rigid &= rig.RightArm.localScale == Vector3.one && rig.LeftArm.localScale == Vector3.one;
				poses++;
				}
			}
		}
		finally
		{
			// Runs when the sweep ends or when an exception leaves the loop. It restores zero
			// velocity, a held Pickup Idle pose and the component's enabled flag. The results are
			// recorded one frame later.
			velocity.SetValue(physical, Vector3.zero);
			owner.controller.currentState = EnemyValuableThrower.State.PickupIdle;
			animator.Play("Pickup Idle", 0, .2f);
			owner.enabled = originalEnabled;
		}
		yield return new WaitForEndOfFrame();
		Check("carry arms clear head", clear, new { poses, overlaps });
		Check("carry hands stay on their own sides", outward, poses);
		Check("carry keeps rigid arm dimensions", rigid, poses);
	}

	private static bool ArmOverlapsHead(CopperGolemRig rig, Transform arm, float side)
	{
		// Separating axis test between two oriented boxes. The arm box is centred 1.5 to its side
		// and 4 down, with half-extents 1.5, 5 and 2. The head box is centred 2.5 up, with
		// half-extents about 4, 2.5 and 5. Both are scaled by lossy scale, and the test returns
		// false as soon as one of the 15 axes separates them.
		Vector3 delta = rig.Head.TransformPoint(new Vector3(0f, 2.5f, 0f))
			- arm.TransformPoint(new Vector3(side * 1.5f, -4f, 0f));
		Vector3[] armAxes = [arm.right, arm.up, arm.forward];
		Vector3[] headAxes = [rig.Head.right, rig.Head.up, rig.Head.forward];
		Vector3 armHalf = Vector3.Scale(arm.lossyScale, new Vector3(1.5f, 5f, 2f));
		Vector3 headHalf = Vector3.Scale(rig.Head.lossyScale, new Vector3(4.015f, 2.515f, 5.015f));
		bool Separated(Vector3 axis)
		{
			// A near-zero cross product from parallel axes cannot separate the boxes, so it
			// returns false and the next axis is tried.
			if (axis.sqrMagnitude < .0000001f) return false;
			axis.Normalize();
			float armRadius = Mathf.Abs(Vector3.Dot(axis, armAxes[0])) * armHalf.x + Mathf.Abs(Vector3.Dot(axis, armAxes[1])) * armHalf.y + Mathf.Abs(Vector3.Dot(axis, armAxes[2])) * armHalf.z;
			float headRadius = Mathf.Abs(Vector3.Dot(axis, headAxes[0])) * headHalf.x + Mathf.Abs(Vector3.Dot(axis, headAxes[1])) * headHalf.y + Mathf.Abs(Vector3.Dot(axis, headAxes[2])) * headHalf.z;
			// The projected centre distance must reach the sum of the projected radii minus
			// 0.00025, so boxes that only just touch count as apart.
			return Mathf.Abs(Vector3.Dot(delta, axis)) >= armRadius + headRadius - .00025f;
		}
		foreach (Vector3 axis in armAxes) if (Separated(axis)) return false;
		foreach (Vector3 axis in headAxes) if (Separated(axis)) return false;
		foreach (Vector3 armAxis in armAxes)
			foreach (Vector3 headAxis in headAxes)
				if (Separated(Vector3.Cross(armAxis, headAxis))) return false;
		return true;
	}

	private static AudioSource FindGolemVoice(string identity)
	{
		// Returns the first scene source whose clip name starts with the golem prefix plus the
		// identity, compared ordinally, or null when there is none.
		return UnityEngine.Object.FindObjectsOfType<AudioSource>()
			.FirstOrDefault(x => x.clip && x.clip.name.StartsWith("VBR/Minecraft/mob/coppergolem/" + identity, StringComparison.Ordinal));
	}

	private static void Capture(EnemyValuableThrowerAnim owner, string label, float yaw = 0f)
	{
		GameObject root = new("VBR Golem capture");
		Camera camera = root.AddComponent<Camera>();
		camera.CopyFrom(Camera.main);
		// Copies the main camera's settings but is disabled, so it draws only on the explicit
		// Render call.
		camera.enabled = false;
		camera.fieldOfView = 40f;
		Vector3 target = owner.transform.position + Vector3.up * .12f;
		Vector3 preferred = Quaternion.AngleAxis(yaw, Vector3.up) * owner.transform.forward;
		// Tries the preferred direction (forward turned by yaw), then right, left and behind. It
		// takes the first spot 2.8 units out and 0.45 up that is free of Default-layer geometry
		// and has a clear line to the target. If none is free, the last spot tried, behind, is
		// used.
		foreach (Vector3 direction in new[] { preferred, owner.transform.right, -owner.transform.right, -owner.transform.forward })
		{
			Vector3 candidate = owner.transform.position + direction * 2.8f + Vector3.up * .45f;
			camera.transform.position = candidate;
			if (!Physics.CheckSphere(candidate, .15f, LayerMask.GetMask("Default")) && !Physics.Linecast(target, candidate, LayerMask.GetMask("Default"))) break;
		}
		camera.transform.LookAt(target);
		GameObject sun = new("VBR Golem capture fill");
		Light light = sun.AddComponent<Light>();
		light.type = LightType.Point;
		light.range = 7f;
		light.intensity = 2f;
		light.transform.position = camera.transform.position + Vector3.up;
		// Renders into a temporary 800 by 800 texture and reads it back while it is the active
		// render texture. It writes a PNG named by label, then restores the previous active
		// texture and frees every object it created.
		RenderTexture texture = RenderTexture.GetTemporary(800, 800, 24);
		RenderTexture active = RenderTexture.active;
		camera.targetTexture = texture;
		camera.Render();
		RenderTexture.active = texture;
		Texture2D image = new(800, 800, TextureFormat.RGB24, false);
		image.ReadPixels(new Rect(0, 0, 800, 800), 0, 0);
		image.Apply();
		File.WriteAllBytes(Path.Combine(output, label + ".png"), image.EncodeToPNG());
		RenderTexture.active = active;
		camera.targetTexture = null;
		RenderTexture.ReleaseTemporary(texture);
		UnityEngine.Object.Destroy(image);
		UnityEngine.Object.Destroy(root);
		UnityEngine.Object.Destroy(sun);
	}
}
