/*
 * Builds a test level in place of the native start room. It strips the start room's geometry,
 * keeps the truck's "Truck Run" child and moves the truck into a walled bay, then lays out five
 * rooms joined by walkways. Each room is a Module with a trigger RoomVolume, level points, a light
 * and a label. Room indices follow AddRoom order: 0 hub, 1 valuables gallery, 2 shop items, 3
 * extraction lab, 4 enemy arena. Arena, ArenaPoint, SamplePosition and the door choice in AddRoom
 * all rely on that order. Materials made here are tracked and destroyed with the component.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.AI;
using Unity.AI.Navigation;
namespace BribeZa.Development
{
    internal sealed class LabMap : MonoBehaviour
    {
        /// <summary>
        /// Filled by Build in a fixed order, so callers index rooms by position rather than by
        /// name.
        /// </summary>
        internal readonly List<Room> Rooms = new();
        /// <summary>
        /// Set by AddRoom to the centre level point of the fifth room added, which is the enemy
        /// arena.
        /// </summary>
        internal LevelPoint ArenaPoint;
        internal LabRestock Restock;
        internal LabDummy Dummy;
        private TMP_FontAsset font;
        private Material floor, wall, trim;
        private readonly List<Material> materials = new();
        /// <summary>
        /// Keys have the form "room:index", so each gallery slot gets at most one name tag.
        /// </summary>
        private readonly HashSet<string> sampleLabels = new();
        internal sealed class Room { internal string Name=""; internal Vector3 Center, Entry; internal float Width, Depth; internal Transform Root; internal RoomVolume Volume; }
        /// <summary>
        /// Sits 0.2 above and 5 north of the arena centre; needs Build to have added all five rooms
        /// first.
        /// </summary>
        internal Vector3 Arena => Rooms[4].Center + new Vector3(0f, 0.2f, 5f);
        private const float ValuableSpacing = 4f;
        private const float ItemSpacing = 3f;
        private const float GalleryMargin = 5f;
        internal void Build()
        {
            // First() throws if there is no StartRoom. The same start room supplies the children
            // removed below and the extraction points moved later.
            var source = FindObjectsOfType<StartRoom>().First();
            // Throws if no loaded font name contains "Liberation", ignoring case.
            font = Resources.FindObjectsOfTypeAll<TMP_FontAsset>().First(x => x.name.IndexOf("Liberation", StringComparison.OrdinalIgnoreCase) >= 0);
            floor = MakeMaterial(new Color(.16f,.18f,.23f)); wall = MakeMaterial(new Color(.25f,.28f,.35f)); trim = MakeMaterial(new Color(.45f,.05f,.85f));
            foreach (string name in new[]{"Floors","Walls","Ceiling","Lights","Hiding Scene","Valuables","Upgrades","Room volume","Level Point"})
            {
                // Level points under a removed child are taken out of LevelPathPoints first, so
                // the later neighbour linking never reaches destroyed points. SetActive(false)
                // hides the child at once, because Destroy only takes effect at the end of the
                // frame.
                Transform t = source.transform.Find(name);
                if (!t)
                    continue;
                foreach (LevelPoint point in t.GetComponentsInChildren<LevelPoint>(true))
                    LevelGenerator.Instance.LevelPathPoints.Remove(point);
                t.gameObject.SetActive(false);
                UnityEngine.Object.Destroy(t.gameObject);
            }
            // Every truck child except "Truck Run" is removed. Because Destroy is deferred,
            // iterating the transform while destroying children is fine. The truck then shifts by
            // (-10,0,-12) into the bay built below.
            Transform truck = source.transform.Find("Truck");
            if (truck)
            {
                foreach (Transform child in truck)
                {
                    if (child.name == "Truck Run")
                        continue;
                    child.gameObject.SetActive(false);
                    UnityEngine.Object.Destroy(child.gameObject);
                }
                truck.position += new Vector3(-10f, 0f, -12f);
                // Static truck map geometry can retain old broad-phase
                // proxies after moving a parent. Reassert every native
                // collider so the preserved walls are immediately solid.
                foreach (var body in truck.GetComponentsInChildren<Rigidbody>())
                    body.position = body.transform.position;
            }
            // Gallery columns are the square root of the count, rounded up, with a minimum of 8.
            // For 100 valuables that gives 10 columns and a width of 9*4+10 = 46. For 40 valuables
            // it gives 7, which is raised to 8.
            int valuables = Mathf.Max(8, Mathf.CeilToInt(Mathf.Sqrt(LabSession.Instance.Valuables.Count)));
            // The same rule applies with a minimum of 6. For 20 items, ceil(4.47) = 5 is raised to
            // 6, giving a width of 5*3+10 = 25.
            int items = Mathf.Max(6, Mathf.CeilToInt(Mathf.Sqrt(LabSession.Instance.Items.Count)));
            float valuableWidth = (valuables - 1) * ValuableSpacing + GalleryMargin * 2f;
            float itemWidth = (items - 1) * ItemSpacing + GalleryMargin * 2f;
            // Hub is 36x30 at z -2, so it spans x -18..18 and z -17..13. The gallery centres are
            // offset by half their width, so their near walls always sit at x -22 and x 22. The
            // 4-long walkways at x ±20 bridge those gaps whatever the gallery size.
            AddRoom("CENTRAL HUB", new Vector3(0,0,-2), 36,30, new Vector3(0,1,2), true);
            AddRoom("VALUABLES GALLERY", new Vector3(-22f-valuableWidth/2f,0,-2), valuableWidth,valuableWidth, new Vector3(-25,1,-2));
            AddRoom("ALL SHOP ITEMS", new Vector3(22f+itemWidth/2f,0,-2), itemWidth,itemWidth, new Vector3(25,1,-2));
            // Extraction lab spans z 17..41 and the arena spans z -53..-21. The walkways at z 15
            // and z -19 each fill the 4-unit gap between the hub and that room.
            AddRoom("EXTRACTION LAB", new Vector3(0,0,29), 26,24, new Vector3(0,1,21));
            AddRoom("ENEMY ARENA", new Vector3(12,0,-37), 32,32, new Vector3(12,1,-25));
            Corridor(new Vector3(-20,0,-2), new Vector3(4,1,8),true); Corridor(new Vector3(20,0,-2), new Vector3(4,1,8),true);
            Corridor(new Vector3(0,0,15), new Vector3(8,1,4)); Corridor(new Vector3(12,0,-19), new Vector3(8,1,4));
            // Dock the native truck half-inside the tall south threshold,
            // with only its cargo mouth carried out into the hub interior.
            // A separate floor supports its wheels.
            Cube(Rooms[0].Root,"Truck bay floor",new Vector3(-10,-.5f,-25),new Vector3(12,1,28),floor);
            // Apron spans z -21..-17 along the hub's south edge, which is also where the arena
            // walkway meets it.
            Cube(Rooms[0].Root,"South apron",new Vector3(0,-.5f,-19),new Vector3(32,1,4),floor);
            // Three solid faces enclose the truck bay.
            Cube(Rooms[0].Root,"Truck bay rear",new Vector3(-10,5,-39),new Vector3(12,10,.5f),wall);
            // Side walls at x -16 and -4 match the bay floor edges and run from z -39 to -21.
            foreach (float x in new float[]{-16,-4})
                Cube(Rooms[0].Root,"Truck bay side",new Vector3(x,5,-30),new Vector3(.5f,10,18),wall);
            // A RoomVolume-layer trigger the size of the bay floor, 8 high, placed under the hub's
            // volume object.
            var bayObject=new GameObject("Truck bay volume"); bayObject.transform.SetParent(Rooms[0].Volume.transform);
            bayObject.transform.position=new Vector3(-10,4,-25); bayObject.layer=LayerMask.NameToLayer("RoomVolume");
            var bayCollider=bayObject.AddComponent<BoxCollider>(); bayCollider.size=new Vector3(12,8,28); bayCollider.isTrigger=true;
            Restock = gameObject.AddComponent<LabRestock>();
            // Must follow AddRoom, because the dummy is placed at Rooms[0].
            BuildDummy();
            // Sorted by z ascending. Throws unless there are at least two, because exactly two are
            // kept.
            var points = source.GetComponentsInChildren<ExtractionPoint>(true).OrderBy(x=>x.transform.position.z).ToArray();
            if (points.Length < 2) throw new InvalidOperationException("Recording prefab has fewer than two extraction points.");
            for (int i=0;i<points.Length;i++)
            {
                var point = points[i];
                // The lowest-z point moves into the hub at (11,0,7), and the next one moves 3
                // north of the extraction lab centre. Both have their rotation reset.
                point.transform.position = i==0 ? new Vector3(11,0,7) : Rooms[3].Center+new Vector3(0,0,3); point.transform.rotation=Quaternion.identity;
                // Every point after the second is hidden and removed from RoundDirector's private
                // list, and the private count drops by one, so the round tracks only the two kept
                // points.
                if (i>1) { point.gameObject.SetActive(false); FieldInfo extractionPointsField=AccessTools.Field(typeof(RoundDirector),"extractionPoints"); extractionPointsField.SetValue(RoundDirector.instance,(int)extractionPointsField.GetValue(RoundDirector.instance)-1);
                    ((List<GameObject>)AccessTools.Field(typeof(RoundDirector),"extractionPointList").GetValue(RoundDirector.instance)).Remove(point.gameObject); }
                // The relocated second point no longer sits in the start room, so its flag is
                // cleared.
                if (i==1) AccessTools.Field(typeof(ExtractionPoint),"inStartRoom").SetValue(point,false);
            }
            // Hub title sits 6 up and 2 inside the north wall: z = -2+15-2 = 11.
            TMP_Text hub = Label(Rooms[0].Root,"CENTRAL HUB\nKESTREL'S DEVELOPER ROOM\nF10  •  TEST CONTROLS",Rooms[0].Center+new Vector3(0,6,Rooms[0].Depth/2f-2f),8);
            hub.rectTransform.sizeDelta=new Vector2(28,3.5f); hub.enableAutoSizing=true; hub.fontSizeMin=4; hub.fontSizeMax=8;
            // Arena hint sits 15 south of the arena centre, just inside the wall that faces the
            // hub.
            Label(Rooms[4].Root,"F10 → ENEMIES\nChoose a creature, then Spawn.\nClear enemies before leaving.",Rooms[4].Center+new Vector3(0,3,-15),8);
            // Staggered opaque cover gives large themes readable depth.
            for (int piece=0;piece<3;piece++)
                Cube(Rooms[4].Root,"Arena cover",Rooms[4].Center+new Vector3(-8+8*piece,1.5f,8),new Vector3(3,3,3),wall);
            // Pushes the transforms set this frame into physics so the new colliders are in place
            // before any query.
            Physics.SyncTransforms();
            Plugin.Instance.InfoLog($"Lab geometry built: {Rooms.Count} rooms, truck preserved, {points.Length} native extraction prefabs found.");
        }
        /// <summary>
        /// Each room is its own object under LevelParent, with a PhotonView, a Normal Module and a
        /// NavMeshModifier. Rooms.Count is read after the add to identify which room is being
        /// built.
        /// </summary>
        private void AddRoom(string name, Vector3 center, float width, float depth, Vector3 entry, bool hub=false)
        {
            var obj = new GameObject("VBR Lab "+name); obj.transform.SetParent(LevelGenerator.Instance.LevelParent.transform);
            obj.AddComponent<PhotonView>().ObservedComponents=new List<Component>(); var module=obj.AddComponent<Module>(); module.type=Module.Type.Normal; obj.AddComponent<NavMeshModifier>();
            Room r = new Room{Name=name,Center=center,Width=width,Depth=depth,Entry=entry,Root=obj.transform}; Rooms.Add(r);
            Cube(obj.transform,"Floor",center+Vector3.down/2,new Vector3(width,1,depth),floor);
            Cube(obj.transform,"Ceiling",center+Vector3.up*10,new Vector3(width,.5f,depth),wall);
            // Axis 0 is the ±x walls and axis 1 the ±z walls. Besides the hub, which opens on all
            // sides, room 2 opens east, room 3 west, room 4 south and room 5 north: always the
            // side facing the hub.
            for (int axis=0;axis<2;axis++) for (int side=-1;side<=1;side+=2)
            {
                // The native valuable/item spawner synchronously maps every
                // landing point from the origin room's validated path
                // points. Expanded galleries therefore retain a real
                // passage to the hub instead of becoming level-load islands.
                bool open = hub || (Rooms.Count==2&&axis==0&&side==1) || (Rooms.Count==3&&axis==0&&side==-1) || (Rooms.Count==4&&axis==1&&side==-1) || (Rooms.Count==5&&axis==1&&side==1);
                // A closed side is one full-length wall slab, 10 high and 0.5 thick.
                if (!open) Cube(obj.transform,"Outer wall",center+(axis==0?new Vector3(side*(width/2),5,0):new Vector3(0,5,side*(depth/2))),axis==0?new Vector3(.5f,10,depth):new Vector3(width,10,.5f),wall);
                else
                {
                    // The hub's south side gets a 32-wide opening for the truck bay and apron;
                    // other doors are 8 wide.
                    float opening = hub&&axis==1&&side==-1 ? 32 : 8;
                    // Each side panel fills half of what the opening leaves. The hub south gives
                    // (36-32)/2 = 2; a 46-wide gallery gives (46-8)/2 = 19.
                    float panel = ((axis==0?depth:width)-opening)/2f;
                    for (int piece=-1;piece<=1;piece+=2)
                    {
                        // Panel centres sit at opening/2+panel/2 from the middle, so each panel
                        // runs from the door edge to the corner. With opening 8 and panel 19, the
                        // centre is at 13.5 and the panel spans 4..23.
                        Vector3 local = axis==0 ? new Vector3(side*(width/2),5,piece*(opening/2+panel/2)) : new Vector3(piece*(opening/2+panel/2),5,side*(depth/2));
                        Vector3 scale = axis==0 ? new Vector3(.5f,10,panel) : new Vector3(panel,10,.5f);
                        Cube(obj.transform,"Wall",center+local,scale,wall);
                    }
                    // The lintel spans heights 6..10, leaving 6 clear above the floor in the
                    // doorway.
                    Vector3 lintelLocal=axis==0?new Vector3(side*(width/2),8,0):new Vector3(0,8,side*(depth/2));
                    Cube(obj.transform,"Door lintel",center+lintelLocal,axis==0?new Vector3(.6f,4,opening):new Vector3(opening,4,.6f),trim);
                }
            }
            // The room's trigger volume covers the full footprint and is 8 high, starting at the
            // floor.
            var volumeObject=new GameObject("Room volume"); volumeObject.transform.SetParent(obj.transform); volumeObject.transform.position=center+Vector3.up*4;
            volumeObject.layer=LayerMask.NameToLayer("RoomVolume"); var volumeCollider=volumeObject.AddComponent<BoxCollider>(); volumeCollider.size=new Vector3(width,8,depth); volumeCollider.isTrigger=true;
            // Uses the first ReverbPreset found, or null if there is none.
            r.Volume=volumeObject.AddComponent<RoomVolume>(); r.Volume.Module=module; r.Volume.ReverbPreset=Resources.FindObjectsOfTypeAll<ReverbPreset>().FirstOrDefault();
            // A 3x3 grid of level points inset 6 from each wall; a 36-wide hub gets x offsets of
            // ±12. The hub skips x = 0 with z <= 0, leaving 7 points.
            for (int x=-1;x<=1;x++) for (int z=-1;z<=1;z++)
            {
                if (hub&&x==0&&z<=0) continue; // keep the hub's centre line free of level points
                var point=new GameObject("Level Point"){layer=LayerMask.NameToLayer("Other")}; point.transform.SetParent(obj.transform);
                // ConnectedPoints starts empty; neighbours are linked after the whole map is
                // built.
                point.transform.position=center+new Vector3(x*(width/2-6),.1f,z*(depth/2-6)); var level=point.AddComponent<LevelPoint>(); level.Room=r.Volume; level.ConnectedPoints=new List<LevelPoint>(); if(Rooms.Count==5&&x==0&&z==0)ArenaPoint=level;
            }
            if (!hub)
            {
                // Label width is the room width less 4, capped at 30.
                var label=Label(obj.transform,name,center+new Vector3(0,7,depth/2-1),10); label.rectTransform.sizeDelta=new Vector2(Mathf.Min(width-4,30),2); label.enableAutoSizing=true; label.fontSizeMin=4; label.fontSizeMax=10;
            }
            var lightObject=new GameObject("Lab light");lightObject.transform.SetParent(obj.transform);lightObject.transform.position=center+Vector3.up*6;
            // The range matches the room's larger dimension so one light covers the room.
            Light light=lightObject.AddComponent<Light>(); light.type=LightType.Point; light.range=Mathf.Max(width,depth); light.intensity=6; light.color=new Color(.8f,.85f,1);
        }
        private void BuildDummy()
        {
            var root = new GameObject("VBR Hub Test Dummy");
            // Native HurtCollider initializes this component before our
            // Rigidbody/parts are ready. Keep it inactive until complete,
            // otherwise sibling order can trigger a null-rigidbody error.
            root.SetActive(false);
            // Native EnemyParentHealth.KillEnemy dereferences
            // EnemyParent.enemyRigidbody and does not declare it optional.
            // Give the dummy the same body a configurable enemy has.
            root.transform.SetParent(Rooms[0].Root,false); root.transform.position=Rooms[0].Center; root.layer=LayerMask.NameToLayer("Enemy");
            // Kinematic and without gravity, so the body never moves under physics.
            var body=root.AddComponent<Rigidbody>(); body.isKinematic=true; body.useGravity=false;
            var surface = MakeMaterial(new Color(0.55f,0.1f,.8f));
            // Captures root and surface; parts use local positions under the root.
            void Part(string name, PrimitiveType type, Vector3 pos, Vector3 size)
            {
                var part=GameObject.CreatePrimitive(type); part.name=name; part.transform.SetParent(root.transform,false);
                part.transform.localPosition=pos; part.transform.localScale=size; part.layer=root.layer; part.GetComponent<Renderer>().sharedMaterial=surface;
            }
            Part("Torso",PrimitiveType.Capsule,new Vector3(0,1.65f,0),new Vector3(.9f,.65f,.65f));
            Part("Head",PrimitiveType.Sphere,new Vector3(0,2.65f,0),Vector3.one*.6f);
            Part("Left arm",PrimitiveType.Cube,new Vector3(-.7f,1.75f,0),new Vector3(.5f,.3f,.4f));
            Part("Right arm",PrimitiveType.Cube,new Vector3(.7f,1.75f,0),new Vector3(.5f,.3f,.4f));
            Part("Stand",PrimitiveType.Cylinder,new Vector3(0,.55f,0),new Vector3(.22f,.55f,.22f));
            Cube(Rooms[0].Root,"Dummy base",root.transform.position+Vector3.up*.1f,new Vector3(1.8f,.2f,1.8f),trim);
            var label=Label(Rooms[0].Root,"TEST DUMMY",root.transform.position+Vector3.up*4,3); label.rectTransform.sizeDelta=new Vector2(5,2); label.enableAutoSizing=true; label.fontSizeMin=1; label.fontSizeMax=3;
            Dummy = root.AddComponent<LabDummy>(); Dummy.Build(surface,label);
            root.SetActive(true);
        }
        /// <summary>
        /// Adds a walkway slab, a 6-high trigger parented to the hub's volume and two trim rails.
        /// With alongX the rails run along x at z ±4; otherwise they run along z at x ±4. The
        /// 8-wide walkways put the rails at their edges.
        /// </summary>
        private void Corridor(Vector3 center, Vector3 size, bool alongX=false)
        {
            Cube(Rooms[0].Root, "Connecting walkway", center+Vector3.down/2,size,floor);
            var volumeObject=new GameObject("Passage room volume");
            volumeObject.transform.SetParent(Rooms[0].Volume.transform);
            volumeObject.transform.position=center+Vector3.up*3;
            volumeObject.layer=LayerMask.NameToLayer("RoomVolume");
            var volumeCollider=volumeObject.AddComponent<BoxCollider>();
            volumeCollider.size=new Vector3(size.x,6,size.z); volumeCollider.isTrigger=true;
            if (alongX) { for (int side=-1;side<=1;side+=2) Cube(Rooms[0].Root,"Walkway rail",center+new Vector3(0,1,side*4),new Vector3(size.x,2,.4f),trim); }
            else for (int side=-1;side<=1;side+=2) Cube(Rooms[0].Root,"Walkway rail",center+new Vector3(side*4,1,0),new Vector3(.4f,2,size.z),trim);
        }
        /// <summary>
        /// Returns a grid slot in a gallery: pitch 4 in room 1, 3 elsewhere. Columns are derived
        /// back from the width, which recovers Build's count: (46-10)/4+1 = 10. For index 13 in
        /// that room, that is column 3, row 1, at x = centre-23+5+12 and z = centre-23+5+4. Rows
        /// start at the south edge.
        /// </summary>
        internal Vector3 SamplePosition(int roomIndex,int i){ Room r=Rooms[roomIndex]; float pitch=roomIndex==1?ValuableSpacing:ItemSpacing; int columns=Mathf.RoundToInt((r.Width-GalleryMargin*2)/pitch)+1; return r.Center+new Vector3(-r.Width/2+GalleryMargin+(i%columns)*pitch,1,-r.Depth/2+GalleryMargin+(i/columns)*pitch); }
        private Material MakeMaterial(Color color)
        {
            // Tries the shaders in order and throws if none is found.
            Shader shader=Shader.Find("Unlit/Color")??Shader.Find("Particles/Standard Unlit")??Shader.Find("Standard");
            if(!shader)throw new InvalidOperationException("No opaque developer-room shader is available.");
            // Forces opaque drawing with the Geometry queue and Opaque tag. Blend and depth-write
            // properties are set only when the shader has them.
            var m=new Material(shader){color=color,renderQueue=(int)UnityEngine.Rendering.RenderQueue.Geometry}; m.SetOverrideTag("RenderType","Opaque");
            if(m.HasProperty("_Mode"))m.SetFloat("_Mode",0); if(m.HasProperty("_SrcBlend"))m.SetInt("_SrcBlend",(int)UnityEngine.Rendering.BlendMode.One);
            if(m.HasProperty("_DstBlend"))m.SetInt("_DstBlend",(int)UnityEngine.Rendering.BlendMode.Zero); if(m.HasProperty("_ZWrite"))m.SetInt("_ZWrite",1);
            // Tracked so OnDestroy can release it.
            materials.Add(m); return m;
        }
        private static void Cube(Transform parent,string name,Vector3 pos,Vector3 size,Material material)
        {
            // The primitive keeps its default collider, so every cube is solid. The size is
            // applied as localScale, so it equals world size only under an unscaled parent.
            GameObject g=GameObject.CreatePrimitive(PrimitiveType.Cube); g.name=name; g.transform.SetParent(parent); g.transform.position=pos; g.transform.localScale=size; g.GetComponent<Renderer>().sharedMaterial=material;
        }
        private TMP_Text Label(Transform parent,string title,Vector3 pos,float size)
        {
            GameObject g=new(title); g.transform.SetParent(parent); g.transform.position=pos; g.transform.rotation=Quaternion.identity; g.AddComponent<LabLabel>();
            // Starts from a 36x8 green, centred box; callers usually resize it and turn on
            // auto-sizing.
            TextMeshPro text=g.AddComponent<TextMeshPro>(); text.font=font; text.text=title; text.fontSize=size; text.alignment=TextAlignmentOptions.Center; text.color=new Color(.2f,1,.35f); text.rectTransform.sizeDelta=new Vector2(36,8);
            return text;
        }
        private void OnDestroy(){foreach(Material m in materials)if(m)Destroy(m);}

        /// <summary>
        /// Adds a name tag 0.6 below and 1.3 south of a gallery slot. Tag width is 3.8 in the
        /// valuables gallery and 2.8 elsewhere, staying under the pitch of 4 or 3. Text that does
        /// not fit ends in an ellipsis.
        /// </summary>
        internal void SampleLabel(int room,int index,string name)
        {
            // Native refresh can reuse a previous LevelGenerator after a
            // fresh scene parent. Label identity is scoped to this map only.
            if(!sampleLabels.Add(room+":"+index))return;
            var l=Label(Rooms[room].Root,name,SamplePosition(room,index)+new Vector3(0,-.6f,-1.3f),3);
            l.rectTransform.sizeDelta=new Vector2(room==1?3.8f:2.8f,.8f); l.overflowMode=TextOverflowModes.Ellipsis; l.enableAutoSizing=true; l.fontSizeMin=1.5f; l.fontSizeMax=3;
        }
    }
}
