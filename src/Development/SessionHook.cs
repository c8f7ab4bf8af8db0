/*
 * Ties the lab into the game's flow. Start-room generation is wrapped so the lab map, its music
 * and path-point links are added after native generation, and then the session populates. When
 * generation finishes at the main menu, the session is restored. Saves are skipped and counted
 * while the session is active. Leaving a generated lab is routed to the main menu as neither
 * completed nor failed. Native UI clicks are dropped while the lab panel exists. LabMusic loads an
 * mp3 from the mod folder and plays it only while the lab is generated, the game is in Main state
 * and music is enabled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using Photon.Pun;
using UnityEngine;
using UnityEngine.Networking;
namespace BribeZa.Development
{
    internal sealed class LabMusic:MonoBehaviour
    {
        private AudioSource source;private AudioClip clip;private UnityWebRequest request;
        /// <summary>
        /// Runs as a coroutine. Each failure logs a warning and stops, leaving clip null, so Update
        /// then does nothing.
        /// </summary>
        private IEnumerator Start()
        {
            // Construct a separate loop whose output mixer is copied from
            // the native level/constant music group.
            source=gameObject.AddComponent<AudioSource>();source.playOnAwake=false;
            source.loop=true;source.pitch=1;source.spatialBlend=0;source.volume=.6f;
            // Prefers the constant-music source and falls back to level music.
            AudioSource native=ConstantMusic.instance?ConstantMusic.instance.GetComponent<AudioSource>():null;
            if(!native&&LevelMusic.instance)native=LevelMusic.instance.GetComponent<AudioSource>();
            if(!native||!native.outputAudioMixerGroup)
            {
                Plugin.Instance.Warn("Lab music: native Music mixer unavailable; playback skipped.");
                yield break;
            }
            source.outputAudioMixerGroup=native.outputAudioMixerGroup;
            string path=System.IO.Path.Combine(Plugin.Instance.ModDirectory,"music","developer_room.mp3");
            if(!System.IO.File.Exists(path)){Plugin.Instance.Warn("Lab music missing: "+path);yield break;}
            // Retain the request so it can be disposed after decoding or on teardown.
            request=UnityWebRequestMultimedia.GetAudioClip(new Uri(path).AbsoluteUri,AudioType.MPEG);
            yield return request.SendWebRequest();
            if(request.result!=UnityWebRequest.Result.Success)
            {
                Plugin.Instance.Warn("Lab music could not load: "+request.error);ReleaseRequest();yield break;
            }
            // The clip is read out before the request is disposed.
            clip=DownloadHandlerAudioClip.GetContent(request);ReleaseRequest();
            if(!clip){Plugin.Instance.Warn("Lab music decoder returned no clip.");yield break;}
            clip.name="VBR/DeveloperRoomMusic";source.clip=clip;
            Plugin.Instance.InfoLog($"Lab music ready: duration={clip.length:F2}s; loop={source.loop}; mixer={source.outputAudioMixerGroup.name}; pitch={source.pitch}");
        }
        private void Update()
        {
            if(!source||!clip)return;
            // Polled every frame; Play and Stop are called only on a change, so a loop already
            // playing is never restarted.
            bool wantsPlayback=LabSession.InMap && LevelGenerator.Instance && LevelGenerator.Instance.Generated
                && GameDirector.instance && GameDirector.instance.currentState==GameDirector.gameState.Main && Plugin.Instance.Music.Value;
            if(wantsPlayback&&!source.isPlaying)source.Play();
            else if(!wantsPlayback&&source.isPlaying)source.Stop();
        }
        private void ReleaseRequest(){request?.Dispose();request=null;}
        private void OnDisable(){if(source)source.Stop();}
        /// <summary>
        /// Aborts any in-flight load before disposing it, and destroys the decoded clip.
        /// </summary>
        private void OnDestroy(){request?.Abort();ReleaseRequest();if(source)source.Stop();if(clip)UnityEngine.Object.Destroy(clip);}
    }
    // While the lab panel is open, native UI clicks are suppressed.
    [HarmonyPatch(typeof(SemiFunc),nameof(SemiFunc.InputUIClick))]
    internal static class LabModalInputPatch
    {
        /// <summary>
        /// Returning false skips the native method, and __result false reports no click. This
        /// applies only with a session, an open panel, and either the main menu or the lab.
        /// </summary>
        private static bool Prefix(ref bool __result)
        {
            if(!LabSession.Instance||!LabSession.Instance.Panel||(!LabSession.AtMainMenu&&!LabSession.InMap))return true;
            __result=false;return false;
        }
    }


    [HarmonyPatch(typeof(LevelGenerator),"StartRoomGeneration")]
    internal static class LabGenerationPatch
    {
        /// <summary>
        /// Replaces the returned enumerator with a wrapper, so native generation runs to completion
        /// before the lab is added.
        /// </summary>
        private static void Postfix(LevelGenerator __instance,ref IEnumerator __result){if(LabSession.InMap)__result=Build(__instance,__result);}
        private static IEnumerator Build(LevelGenerator generator,IEnumerator original)
        {
            while(original.MoveNext())yield return original.Current;
            var map=generator.gameObject.AddComponent<LabMap>();LabSession.Instance.Map=map;map.Build();
            var musicObject=new GameObject("VBR Developer Room Music");
            musicObject.transform.SetParent(map.transform,false); musicObject.AddComponent<LabMusic>();
            // Waiting one frame lets the objects destroyed during Build actually be removed.
            yield return null;
            // Once native start-room generation has completed, link each
            // path point to its neighbours within range.
            foreach(LevelPoint point in generator.LevelPathPoints)point.ConnectedPoints=new List<LevelPoint>(generator.LevelPathPoints.FindAll(x=>x!=point&&Vector3.Distance(x.transform.position,point.transform.position)<32));
            LabSession.Instance.StartCoroutine(LabSession.Instance.Populate());
        }
    }
    [HarmonyPatch(typeof(LevelGenerator),"GenerateDoneApply")]
    internal static class LabExitRestorePatch
    {
        /// <summary>
        /// Runs after generation finishes; restores only when the session is active and the game is
        /// back at the main menu.
        /// </summary>
        private static void Postfix(){if(LabSession.Active&&LabSession.AtMainMenu)LabSession.Instance.Restore();}
    }
    [HarmonyPatch]
    internal static class LabSaveGuard
    {
        /// <summary>
        /// Counts saves skipped while the session was active.
        /// </summary>
        internal static int Blocked;
        private static IEnumerable<MethodBase> TargetMethods()
        {
            foreach(string name in new[]{"SaveFileSave","SaveGame","SaveFileDelete"})yield return AccessTools.Method(typeof(StatsManager),name);
        }
        /// <summary>
        /// Returning false skips the StatsManager save or delete.
        /// </summary>
        private static bool Prefix(){if(!LabSession.Active)return true;Blocked++;return false;}
    }
    [HarmonyPatch(typeof(RunManager),nameof(RunManager.ChangeLevel))]
    internal static class LabExitRoutePatch
    {
        /// <summary>
        /// Applies only once the lab is generated: the next level change becomes a main-menu return
        /// with both outcome flags cleared.
        /// </summary>
        private static void Prefix(ref bool _completedLevel,ref bool _levelFailed,ref RunManager.ChangeLevelType _changeLevelType){if(LabSession.InMap&&LevelGenerator.Instance&&LevelGenerator.Instance.Generated){_completedLevel=false;_levelFailed=false;_changeLevelType=RunManager.ChangeLevelType.MainMenu;}}
    }
}
