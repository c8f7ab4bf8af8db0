/*
 * Builds and animates a glowing aura attached to a chest. A static loader runs once: it reads four
 * custom mesh files and four PNG masks from the mod folder, builds five transparent particle
 * materials, and stores everything in static arrays that every instance shares. Create triggers
 * that load and returns null if it failed; otherwise it adds a child object carrying two halo
 * quads, a FortniteChestFlow component and a point light. Enabled instances sit in a static
 * registry, and one Camera.onPreCull handler re-aims each of them toward whichever camera is about
 * to render. LateUpdate animates scale, position and light pulse, and DisposeAssets unhooks the
 * handler, clears the registry and destroys the shared assets.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Rendering;
namespace BribeZa.Visuals
{
	internal sealed class FortniteChestEffects : MonoBehaviour
	{
		/// <summary>
		/// Instances currently enabled; BeforeCamera walks this list once per rendering camera.
		/// </summary>
		private static readonly List<FortniteChestEffects> Active=new List<FortniteChestEffects>();
		private static readonly Mesh[] Sheets=new Mesh[4];
		private static readonly Material[] Finishes=new Material[5];
		private static readonly Texture2D[] Textures=new Texture2D[4];
		private static readonly int Tint=Shader.PropertyToID("_Color");
		/// <summary>
		/// attempted stops Load from retrying after a failure until DisposeAssets resets it;
		/// subscribed keeps the pre-cull handler from being added more than once.
		/// </summary>
		private static bool attempted,subscribed;
		/// <summary>
		/// One block is reused for both halos; Set clears it first so one halo's color never
		/// carries over to the other.
		/// </summary>
		private readonly MaterialPropertyBlock block=new MaterialPropertyBlock();
		private readonly MeshRenderer[] halos=new MeshRenderer[2];
		private Transform corona,glow;
		private FortniteChestFlow flow;
		private Light treasureLight;
		private bool ready;
		private float phase;
		/// <summary>
		/// Returns null when the smoke mesh or first material is missing after loading, so callers
		/// must handle null; scale is applied uniformly to the aura root.
		/// </summary>
		internal static FortniteChestEffects Create(Transform owner,Vector3 offset,float scale,int layer){
			if(!attempted)Load();
			if(!Sheets[0]||!Finishes[0])return null;
			var root=new GameObject("VBR Fortnite Chest Aura"){layer=layer};
			root.transform.SetParent(owner,false);
			root.transform.localPosition=offset;root.transform.localScale=Vector3.one*scale;
			var effect=root.AddComponent<FortniteChestEffects>();effect.Initialize(layer);return effect;
		}
		private void Initialize(int layer){
			// Abs of the instance ID mod 997 gives 0 to 996, so nearby chests pulse out of step;
			// e.g. ID -12345 gives 381, times .037 = 14.097 seconds of offset.
			phase=Mathf.Abs(GetInstanceID()%997)*.037f;
			// halos[0] is the corona and halos[1] the glow; Set and FaceCamera rely on these
			// indexes.
			corona=AddHalo("Fortnite Corona",1,2,0,layer);glow=AddHalo("Fortnite Glow",2,3,1,layer);
			corona.localPosition=glow.localPosition=Vector3.back*.25f;
			// The flow gets the smoke mesh and materials 0, 1 and 4; its Velocity later drives
			// halo scale and alpha.
			flow=gameObject.AddComponent<FortniteChestFlow>();
			flow.Initialize(Sheets[0],Finishes[0],Finishes[1],Finishes[4],layer);
			var lightObject=new GameObject("Fortnite TreasureLight"){layer=layer};
			lightObject.transform.SetParent(transform,false);
			lightObject.transform.localPosition=new Vector3(0,.9300176f,-.6541716f);
			treasureLight=lightObject.AddComponent<Light>();
			treasureLight.type=LightType.Point;
			treasureLight.color=new Color32(255,193,83,255);
			// Range follows the world x scale, so a chest at scale 2 gets a 4.6-unit light.
			treasureLight.range=2.3f*Mathf.Abs(transform.lossyScale.x);
			treasureLight.intensity=.6f;
			treasureLight.shadows=LightShadows.Hard;
			treasureLight.shadowStrength=.85f;
			treasureLight.shadowResolution=LightShadowResolution.Low;
			treasureLight.renderMode=LightRenderMode.Auto;
			// Set last, so LateUpdate and BeforeCamera skip an instance that has not finished
			// building.
			ready=true;
		}
		private Transform AddHalo(string name,int mesh,int material,int index,int layer){
			var child=new GameObject(name){layer=layer};child.transform.SetParent(transform,false);
			child.AddComponent<MeshFilter>().sharedMesh=Sheets[mesh];
			var renderer=child.AddComponent<MeshRenderer>();renderer.sharedMaterial=Finishes[material];
			renderer.shadowCastingMode=ShadowCastingMode.Off;renderer.receiveShadows=false;
			renderer.lightProbeUsage=LightProbeUsage.Off;renderer.reflectionProbeUsage=ReflectionProbeUsage.Off;
			halos[index]=renderer;return child.transform;
		}
		/// <summary>
		/// The handler is static and shared by the class; disabling or destroying an instance only
		/// removes it from Active, and the handler stays until DisposeAssets.
		/// </summary>
		private void OnEnable(){if(!Active.Contains(this))Active.Add(this);if(!subscribed){Camera.onPreCull+=BeforeCamera;subscribed=true;}}
		private void OnDisable(){Active.Remove(this);}
		private void OnDestroy(){Active.Remove(this);}
		private void LateUpdate(){
			if(!ready)return;
			float time=Time.time+phase;
			// A speed of 2 or more maps to 1; e.g. speed 1 gives .5, so the corona scale becomes
			// .78 + .035 = .815.
			float velocity=Mathf.Clamp01(flow.Velocity.magnitude/2f);
			// wave swings between .9 and 1.0.
			float wave=.95f+.05f*Mathf.Sin(time*2.1f);
			corona.localScale=Vector3.one*(.78f+velocity*.07f);
			glow.localScale=Vector3.one*(.95f+velocity*.07f);
			// The glow is lifted .35 local units, then dropped by .25 times the world scale; at
			// scale 2 that is a .5-unit drop.
			glow.position=transform.TransformPoint(new Vector3(0,.35f,0))-Vector3.up*(.25f*Mathf.Abs(transform.lossyScale.x));
			treasureLight.intensity=.6f*wave;
			// Gives a default orientation each frame; BeforeCamera then overrides it per camera
			// just before that camera renders.
			var camera=GameDirector.instance?GameDirector.instance.MainCamera:Camera.main;
			if(camera)FaceCamera(camera);
		}
		private void Set(int index,Color color){
			block.Clear();block.SetColor(Tint,color);halos[index].SetPropertyBlock(block);
		}
		private static void BeforeCamera(Camera camera){
			// Reflection and preview cameras are skipped, and the layer mask test limits re-aiming
			// to cameras that actually draw the aura's layer.
			if(!camera||camera.cameraType==CameraType.Reflection||camera.cameraType==CameraType.Preview)return;
			foreach(var effect in Active)if(effect&&effect.ready&&(camera.cullingMask&(1<<effect.gameObject.layer))!=0)effect.FaceCamera(camera);
		}
		private void FaceCamera(Camera camera){
			// Flattening onto the ground plane turns the halos only about the vertical axis; a
			// camera straight above leaves the previous rotation in place.
			var toCamera=Vector3.ProjectOnPlane(camera.transform.position-transform.position,Vector3.up);
			if(toCamera.sqrMagnitude<=.0001f)return;
			var rotation=Quaternion.LookRotation(toCamera,Vector3.up);corona.rotation=rotation;glow.rotation=rotation;
			// Cosine between the camera direction and the chest's world back axis, the side the
			// halos are offset toward.
			float facing=Vector3.Dot(toCamera.normalized,transform.TransformDirection(Vector3.back));
			// facing -.2 or lower gives .12 and .45 or higher gives 1; e.g. facing .125 gives
			// InverseLerp .5, SmoothStep .5, and visibility .56.
			float visibility=Mathf.Lerp(.12f,1f,Mathf.SmoothStep(0,1,Mathf.InverseLerp(-.2f,.45f,facing)));
			float velocity=Mathf.Clamp01(flow.Velocity.magnitude/2f);float wave=.95f+.05f*Mathf.Sin((Time.time+phase)*2.1f);
			// Channels above 1 overbrighten the additive halos; the glow's alpha factor never
			// drops below .65 of full.
			Set(0,new Color(1.5f,.95f,.005f,(.24f+velocity*.05f)*wave*visibility));
			Set(1,new Color(1.4f,.85f,.004f,(.28f+velocity*.05f)*wave*Mathf.Lerp(.65f,1f,visibility)));
		}
		private static void Load(){
			attempted=true;
			try{
				var folder=Path.Combine(Plugin.Instance.ModDirectory,"models","fortnite-chest","effects");
				// Each array index is passed as the kind, which picks the vertex alpha shaping in
				// ReadSheet.
				string[] names={"smoke","corona","glow","sprites"};for(int i=0;i<names.Length;i++)Sheets[i]=ReadSheet(Path.Combine(folder,names[i]+".fxmesh"),i);
				names=new[]{"smoke-main","smoke-secondary","flare","wisps"};
				for(int i=0;i<names.Length;i++){
					// The 2x2 size is replaced by LoadImage; only flare and wisps get mipmaps, and
					// all textures are created as linear.
					Texture2D texture=new Texture2D(2,2,TextureFormat.RGBA32,i>=2,true){name="VBR Fortnite "+names[i],wrapMode=TextureWrapMode.Clamp,filterMode=FilterMode.Trilinear};Textures[i]=texture;
					if(!texture.LoadImage(File.ReadAllBytes(Path.Combine(folder,names[i]+".png")),true))throw new InvalidDataException("Invalid chest aura mask "+names[i]);
				}
				var source=Shader.Find("Particles/Standard Unlit");
				if(!source)throw new InvalidDataException("Native particle shader unavailable.");
				for(int i=0;i<Finishes.Length;i++){
					var material=new Material(source){name="VBR Fortnite aura "+i};Finishes[i]=material;
					// Material 3 uses a white texture, and material 4 reuses the wisps texture.
					material.mainTexture=i==3?Texture2D.whiteTexture:Textures[i==4?3:i];
					material.color=i==0?new Color(1.2f,.72f,.005f,.75f):i==1?new Color(1.4f,.84f,.007f,.22f):i==4?new Color(1,.48f,.003f,.16f):Color.white;
					material.SetOverrideTag("RenderType","Transparent");material.SetFloat("_Mode",i==0?2:4);material.SetFloat("_ColorMode",0);
					// Material 0 is alpha-blended; every other material adds onto the background.
					material.SetInt("_BlendOp",0);material.SetInt("_SrcBlend",(int)BlendMode.SrcAlpha);material.SetInt("_DstBlend",i==0?(int)BlendMode.OneMinusSrcAlpha:(int)BlendMode.One);
					material.SetInt("_ZWrite",0);material.SetInt("_ZTest",(int)CompareFunction.LessEqual);material.SetInt("_Cull",(int)CullMode.Off);
					material.EnableKeyword("_ALPHABLEND_ON");material.DisableKeyword("_ALPHATEST_ON");material.DisableKeyword("_ALPHAPREMULTIPLY_ON");material.DisableKeyword("_ALPHAMODULATE_ON");
					// Soft particles fade out over .3 units of depth, so the fade params hold
					// 1/.3.
					material.SetFloat("_SoftParticlesEnabled",1);material.SetFloat("_SoftParticleNearFadeDistance",0);material.SetFloat("_SoftParticleFarFadeDistance",.3f);
					material.SetVector("_SoftParticleFadeParams",new Vector4(0,1/.3f,0,0));
					// Each material draws one queue slot after the previous one.
					material.SetVector("_CameraFadeParams",Vector4.zero);material.EnableKeyword("_FADING_ON");material.renderQueue=(int)RenderQueue.Transparent+i;
				}
			}catch(Exception exception){ReleaseAssets();Plugin.Instance.Warn("Could not load the Fortnite chest aura: "+exception.Message);}
		}
		private static Mesh ReadSheet(string path,int kind){
			using(var reader=new BinaryReader(File.OpenRead(path))){
				if(reader.ReadUInt32()!=0x31584656u)throw new InvalidDataException("Invalid chest FX header.");
				int vertexCount=reader.ReadInt32(),indexCount=reader.ReadInt32();
				// The file length must equal the 12-byte header plus 28 bytes per vertex (seven
				// floats) plus 4 per index; e.g. 4 vertices and 6 indices give 148 bytes.
				if(vertexCount<3||vertexCount>65535||indexCount<3||indexCount>100000||indexCount%3!=0||reader.BaseStream.Length!=12L+vertexCount*28L+indexCount*4L)throw new InvalidDataException("Invalid chest FX size.");
				var vertices=new Vector3[vertexCount];var uv=new Vector2[vertexCount];var data=new Vector2[vertexCount];var colors=new Color[vertexCount];
				for(int i=0;i<vertexCount;i++){vertices[i]=new Vector3(Finite(reader),Finite(reader),Finite(reader));uv[i]=new Vector2(Finite(reader),Finite(reader));data[i]=new Vector2(Finite(reader),Finite(reader));
					float alpha=1;
					if(kind==0){
						// Smoke fades out with an elliptical radius about z = -.12 between .55 and
						// 1.05, above a height of .27 to .475, and toward both ends of uv.y up to
						// .841.
						float radius=Mathf.Sqrt(vertices[i].x*vertices[i].x+Mathf.Pow((vertices[i].z+.12f)*1.2f,2));
						float silhouette=1-Mathf.SmoothStep(0,1,Mathf.InverseLerp(.55f,1.05f,radius));
						float height=1-Mathf.SmoothStep(0,1,Mathf.InverseLerp(.27f,.475f,vertices[i].y));
						alpha=Mathf.Pow(Mathf.Clamp01(Mathf.Sin(Mathf.Clamp01(uv[i].y/.841f)*Mathf.PI)),.8f)*silhouette*height;}
					// Corona alpha starts at .55 and falls linearly to zero at y = 1.43.
					if(kind==1)alpha=.55f*Mathf.Clamp01(1-vertices[i].y/1.43f);
					// Glow uses a cubed circular falloff of radius 1.25 centered at y = .05.
					if(kind==2){float x=vertices[i].x/1.25f,y=(vertices[i].y-.05f)/1.25f;alpha=Mathf.Pow(Mathf.Clamp01(1-x*x-y*y),3);}
					if(kind==1||kind==2)alpha*=Mathf.SmoothStep(0,1,Mathf.InverseLerp(0,.16f,vertices[i].y));
					colors[i]=new Color(1,1,1,alpha);
					}
				var indices=new int[indexCount];for(int i=0;i<indices.Length;i++){indices[i]=reader.ReadInt32();if(indices[i]<0||indices[i]>=vertexCount)throw new InvalidDataException("Invalid chest FX index.");}
				// Corona and glow sample their texture through the extra coordinate pair; the
				// fixed 4-unit bounds keep culling independent of the vertex data.
				return new Mesh{name="VBR Fortnite source FX "+kind,vertices=vertices,uv=kind==1||kind==2?data:uv,uv2=data,colors=colors,triangles=indices,bounds=new Bounds(Vector3.up*.5f,Vector3.one*4)};
			}
		}
		/// <summary>
		/// Rejects NaN and infinite values.
		/// </summary>
		private static float Finite(BinaryReader reader){float value=reader.ReadSingle();if(!float.IsFinite(value))throw new InvalidDataException("Invalid chest FX coordinate.");return value;}
		private static void ReleaseAssets(){
			foreach(var mesh in Sheets)if(mesh)UnityEngine.Object.Destroy(mesh);foreach(var material in Finishes)if(material)UnityEngine.Object.Destroy(material);foreach(var texture in Textures)if(texture)UnityEngine.Object.Destroy(texture);
			Array.Clear(Sheets,0,Sheets.Length);Array.Clear(Finishes,0,Finishes.Length);Array.Clear(Textures,0,Textures.Length);
		}
		/// <summary>
		/// Resetting attempted makes the next Create reload from disk.
		/// </summary>
		internal static void DisposeAssets(){if(subscribed)Camera.onPreCull-=BeforeCamera;subscribed=false;Active.Clear();ReleaseAssets();attempted=false;}
	}
}
