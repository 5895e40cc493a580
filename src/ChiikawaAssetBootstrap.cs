/*
 * Holds a base class of procedural mesh builders and the startup routine that assembles the world.
 * ChiikawaGearPiece subclasses call its protected helpers to make primitives, rounded boxes, tubes
 * and lathe surfaces under a parent transform. Each helper ends in MeshObject or Primitive, which
 * parent the object, assign a shared material and optionally add an outline shell. Every mesh and
 * material made through these helpers is registered with Own, and OnDestroy releases them with the
 * component. ChiikawaAssetBootstrap runs once after the first scene loads and creates the state,
 * ground, light, player, camera, world and interface objects in a fixed order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.InputSystem;
using Unity.Cinemachine;

namespace ChiikawaAdventure
{
    public abstract class ChiikawaGearPiece : MonoBehaviour
    {
        /// <summary>
        /// Runtime-made meshes and materials are not destroyed with their GameObjects, so they are
        /// collected here and released in OnDestroy.
        /// </summary>
        protected readonly List<UnityEngine.Object> owned=new List<UnityEngine.Object>();
        /// <summary>
        /// Unity's bool conversion skips null or already destroyed objects, and the value is
        /// returned unchanged so a call can wrap a constructor inline.
        /// </summary>
        protected T Own<T>(T value) where T : UnityEngine.Object { if(value) owned.Add(value); return value; }
        /// <summary>
        /// Falls back from the Lit shader to Simple Lit, and sets _BaseColor as well as color
        /// because URP shaders read that property.
        /// </summary>
        protected Material Fabric(string name,Color color,float smoothness=.18f,float metallic=0){Shader shader=Shader.Find("Universal Render Pipeline/Lit");if(!shader)shader=Shader.Find("Universal Render Pipeline/Simple Lit");Material material=Own(new Material(shader){name=name,color=color});material.SetColor("_BaseColor",color);material.SetFloat("_Smoothness",smoothness);material.SetFloat("_Metallic",metallic);return material;}
        protected Material MakeMaterial(string name,Color color,float smoothness=.18f,float metallic=0){return Fabric(name,color,smoothness,metallic);}
        protected Transform Group(Transform parent,string name,Vector3 position){Transform t=new GameObject(name).transform;t.SetParent(parent,false);t.localPosition=position;return t;}
        protected GameObject Sphere(Transform parent,string name,Vector3 position,Vector3 size,Material material,bool outline=false)=>Primitive(parent,name,position,size,material,PrimitiveType.Sphere,outline);
        protected GameObject Ball(Transform parent,string name,Vector3 position,Vector3 size,Material material,bool outline=false)=>Sphere(parent,name,position,size,material,outline);
        /// <summary>
        /// The collider is disabled first because Destroy only takes effect at the end of the
        /// frame. Edit mode needs DestroyImmediate.
        /// </summary>
        protected GameObject Primitive(Transform parent,string name,Vector3 position,Vector3 size,Material material,PrimitiveType type,bool outline=false){GameObject go=GameObject.CreatePrimitive(type);go.name=name;go.transform.SetParent(parent,false);go.transform.localPosition=position;go.transform.localScale=size;Collider collider=go.GetComponent<Collider>();collider.enabled=false;if(Application.isPlaying)Destroy(collider);else DestroyImmediate(collider);go.GetComponent<MeshRenderer>().sharedMaterial=material;if(outline)AddOutline(go);return go;}
        /// <summary>
        /// Every Box is a rounded mesh, never a cube primitive.
        /// </summary>
        protected GameObject Box(Transform parent,string name,Vector3 position,Vector3 size,Material material,bool outline=false)=>RoundedBox(parent,name,position,size,material,outline);
        // A superellipsoid unit volume: a box shape with rounded corners, scaled to the requested size.
        protected GameObject RoundedBox(Transform parent,string name,Vector3 position,Vector3 size,Material material,bool outline=false){
            // A signed power below one pushes values toward ±1 and flattens the sphere into a box.
            // For example, 0.5 becomes about 0.83, and -0.5 becomes -0.83.
            float Curve(float value)=>Mathf.Sign(value)*Mathf.Pow(Mathf.Abs(value),.27f);
            List<Vector3> vertices=new List<Vector3>();List<int> triangles=new List<int>();
            // A 17 by 25 grid runs from the south to the north pole. The last slice repeats slice
            // 0 so the seam closes. Max(0, …) stops a tiny negative cosine at a pole from making
            // Pow return NaN. The half scale keeps the shape within ±0.5, so localScale equals the
            // requested size.
            const int stacks=16,slices=24;for(int stack=0;stack<=stacks;stack++)for(int slice=0;slice<=slices;slice++){float polar=-Mathf.PI*.5f+Mathf.PI*stack/stacks,azimuth=Mathf.PI*2*slice/slices;float equator=Mathf.Pow(Mathf.Max(0,Mathf.Cos(polar)),.27f);vertices.Add(new Vector3(equator*Curve(Mathf.Cos(azimuth))*.5f,Curve(Mathf.Sin(polar))*.5f,equator*Curve(Mathf.Sin(azimuth))*.5f));if(stack!=stacks&&slice!=slices){int index=stack*(slices+1)+slice;triangles.AddRange(new[]{index,index+slices+1,index+1,index+1,index+slices+1,index+slices+2});}}
            GameObject go=MeshObject(name,parent,vertices,triangles,material,outline);go.transform.localPosition=position;go.transform.localScale=size;return go;
        }
        /// <summary>
        /// The inputs are copied into new lists, and normals are recalculated because none are
        /// supplied.
        /// </summary>
        protected GameObject MeshObject(string name,Transform parent,IList<Vector3> vertices,IList<int> triangles,Material material,bool outline=false){Mesh mesh=Own(new Mesh{name=name});mesh.SetVertices(new List<Vector3>(vertices));mesh.SetTriangles(new List<int>(triangles),0);mesh.RecalculateNormals();mesh.RecalculateBounds();var go=new GameObject(name);go.transform.SetParent(parent,false);go.AddComponent<MeshFilter>().sharedMesh=mesh;go.AddComponent<MeshRenderer>().sharedMaterial=material;if(outline)AddOutline(go);return go;}
        /// <summary>
        /// The tangent uses both neighbours, or one neighbour at an end. The helper axis switches
        /// to forward when the tangent is within about 20° of vertical, so the cross product never
        /// collapses. Each ring has sides+1 vertices so its seam closes, and the ends stay open.
        /// </summary>
        protected GameObject Tube(Transform parent,string name,IList<Vector3> points,float radius,Material material,int sides=10){List<Vector3> vertices=new List<Vector3>();List<int> triangles=new List<int>();for(int i=0;i<points.Count;i++){Vector3 tangent=(points[Mathf.Min(i+1,points.Count-1)]-points[Mathf.Max(i-1,0)]).normalized;Vector3 helper=Mathf.Abs(Vector3.Dot(tangent,Vector3.up))>.94f?Vector3.forward:Vector3.up;Vector3 side=Vector3.Cross(tangent,helper).normalized,up=Vector3.Cross(side,tangent).normalized;for(int sample=0;sample<=sides;sample++){float angle=sample*Mathf.PI*2/sides;vertices.Add(points[i]+(side*Mathf.Cos(angle)+up*Mathf.Sin(angle))*radius);if(i!=points.Count-1&&sample!=sides){int at=i*(sides+1)+sample;triangles.AddRange(new[]{at,at+sides+1,at+1,at+1,at+sides+1,at+sides+2});}}}
            return MeshObject(name,parent,vertices,triangles,material,false);
        }
        protected GameObject Lathe(Transform parent,string name,IList<Vector2> radiusHeight,Material material,int segments=48,bool outline=false){
            List<Vector3> vertices=new List<Vector3>();List<int> triangles=new List<int>();
            // Each profile point gives a radius (x) and a height (y) and is swept around the Y
            // axis. Consecutive rings are joined by two triangles per segment.
            for(int h=0;h<radiusHeight.Count;h++)for(int s=0;s<=segments;s++){float angle=s*Mathf.PI*2/segments;vertices.Add(new Vector3(Mathf.Cos(angle)*radiusHeight[h].x,radiusHeight[h].y,Mathf.Sin(angle)*radiusHeight[h].x));if(h!=radiusHeight.Count-1&&s!=segments){int at=h*(segments+1)+s;triangles.AddRange(new[]{at,at+segments+1,at+1,at+1,at+segments+1,at+segments+2});}}
            return MeshObject(name,parent,vertices,triangles,material,outline);
        }
        // Slightly enlarged shell of the same mesh, drawn with the ChiikawaOutline material when that resource exists.
        protected void AddOutline(GameObject source,float expansion=1.018f){Material outline=Resources.Load<Material>("Characters/ChiikawaOutline");if(!outline)return;Mesh mesh=source.GetComponent<MeshFilter>().sharedMesh;GameObject shell=new GameObject("Fine cocoa seam contour");shell.transform.SetParent(source.transform,false);shell.transform.localScale=Vector3.one*expansion;shell.AddComponent<MeshFilter>().sharedMesh=mesh;MeshRenderer renderer=shell.AddComponent<MeshRenderer>();renderer.sharedMaterial=outline;renderer.shadowCastingMode=UnityEngine.Rendering.ShadowCastingMode.Off;}
        /// <summary>
        /// Overrides must call this base method, or the owned assets leak.
        /// </summary>
        protected virtual void OnDestroy(){foreach(UnityEngine.Object asset in owned)if(asset){if(Application.isPlaying)Destroy(asset);else DestroyImmediate(asset);}}
    }

    public sealed class ChiikawaGeneratedAssets : ScriptableObject {}

    /// <summary>
    /// The game's start: builds what a scene would hold, in this order because each later Awake
    /// and Start looks the earlier ones up.
    /// </summary>
    public static class ChiikawaAssetBootstrap
    {
        /// <summary>
        /// Unity calls this static method by itself after the first scene loads, so no scene object
        /// has to reference it.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        private static void CreateWorld()
        {
            ChiikawaIdleState.Create();
            // The ground's top is at y = 0, and it reaches past the farthest region and candy at ±300.
            GameObject ground=new GameObject("Ground");ground.transform.position=new Vector3(0,-.5f,0);ground.AddComponent<BoxCollider>().size=new Vector3(800,1,800);
            // A 50° downward pitch gives the directional sun angled shadows.
            Light sun=new GameObject("Sun").AddComponent<Light>();sun.type=LightType.Directional;sun.transform.rotation=Quaternion.Euler(50,-30,0);
            // A limit of 300 keeps the player inside the 800-wide ground.
            ChiikawaPlayer player=ChiikawaPlayer.CreateCharacter(Vector3.zero).GetComponent<ChiikawaPlayer>();player.WorldLimit=300;
            // The target is assigned right after AddComponent, before the camera's Start can run.
            ChiikawaCamera view=new GameObject("Main Camera"){tag="MainCamera"}.AddComponent<ChiikawaCamera>();view.Target=player.transform;
            // The world and HUD receive the player directly instead of searching for it.
            ChiikawaIdleWorld.Create(player);ChiikawaIdleUI.Create();ChiikawaAdventureHUD.Create(player);new GameObject("World Life").AddComponent<ChiikawaWorldLife>();
            // Character selection is created last, once the player, camera and HUD it may use
            // already exist.
            ChiikawaCharacterSelection.Create(player);
        }
    }
}
