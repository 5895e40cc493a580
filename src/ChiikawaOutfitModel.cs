/*
 * Builds a procedural 3D outfit for a character's torso from an equipment item, then keeps its
 * sleeves and cape moving with the body each frame. Build makes a child object, finds the torso,
 * player and avatar above it, and calls Create, which picks one of twelve rarity designs or one of
 * ten themed Common costumes. Every piece is placed through one body model. Body and
 * BodySectionPower give the torso's superellipse cross-section at a height, and Z lifts a 2D front
 * point onto that surface plus an offset, so patches, seams and buttons sit on the shells. Z reads
 * the fit and themed fields, so those fields must be set before any decoration is built.
 */
using UnityEngine;
using System.Collections.Generic;
namespace ChiikawaAdventure
{
    public sealed class ChiikawaOutfitModel : ChiikawaGearPiece
    {
        /// <summary>
        /// Parallel lists: entry i of sleeves is the sleeve root that LateUpdate moves onto arm
        /// transform i of sleeveTargets, and that arm may be null.
        /// </summary>
        readonly List<Transform> sleeves = new List<Transform>();
        readonly List<Transform> sleeveTargets = new List<Transform>();
        /// <summary>
        /// torso is the build parent's parent and is searched for ArmLeft and ArmRight. flowing
        /// stays null unless Cape runs, and it is the only part LateUpdate sways.
        /// </summary>
        private Transform torso, flowing; private ChiikawaPlayer player;
        Chiikawa3DCharacter avatar;
        private Material cream, seam, gold, pink, blue;
        /// <summary>
        /// -1 means a rarity design; 0–9 selects a themed costume and makes Z use
        /// ThemedSurfaceOffset instead of the fit fields.
        /// </summary>
        int themedDesign = -1;
        /// <summary>
        /// For flared designs, Create copies the main shell's flare, bottom and top into these
        /// fields, so Z widens decorations by the same quadratic as the shell below them.
        /// </summary>
        float fitFlare, fitBottom, fitTop, fitLift;
        /// <summary>
        /// Each entry is (height, half-width, half-depth), with heights ascending from .14 to .88.
        /// Body interpolates this table only when no avatar is found.
        /// </summary>
        static readonly Vector3[] Profile={new Vector3(.14f,0,0),new Vector3(.17f,.24f,.22f),new Vector3(.25f,.34f,.29f),new Vector3(.38f,.39f,.32f),new Vector3(.52f,.435f,.345f),new Vector3(.63f,.50f,.375f),new Vector3(.72f,.62f,.425f),new Vector3(.88f,.71f,.455f)};
        
        /// <summary>
        /// Creates the outfit under parent without keeping world position. It requires parent to
        /// have a parent of its own, because that grandparent becomes the torso searched for arms.
        /// Player and avatar can be null, and the code then falls back to the built-in profile and
        /// a still cape.
        /// </summary>
        public static GameObject Build(Transform parent, EquipmentItem item)
        {
            GameObject o=new GameObject("Tailored 3D outfit · "+item.Name);o.transform.SetParent(parent,false);var m=o.AddComponent<ChiikawaOutfitModel>();
            m.torso=parent.parent;m.player=parent.GetComponentInParent<ChiikawaPlayer>();m.avatar=parent.GetComponentInParent<Chiikawa3DCharacter>();m.Create(item);return o;
        }
        /// <summary>
        /// Returns the torso's half-width (x) and half-depth (y) at height y, never below .05.
        /// </summary>
        Vector2 Body(float y)
        {
            if(avatar)return avatar.TorsoSurfaceRadii(y);
            // Finds the profile segment that holds y, stopping at index 6 so that i+1 stays valid.
            // Example: for y=.38 the index stops at 2 and t=InverseLerp(.25,.38,.38)=1. Because
            // InverseLerp clamps, heights below .14 or above .88 take the first or last entry.
            int i=0;while(i<Profile.Length-2&&y>Profile[i+1].x)i++;float t=Mathf.InverseLerp(Profile[i].x,Profile[i+1].x,y);
            // Catmull-Rom spline through four neighbouring profile entries. It passes exactly
            // through p1 at t=0 and p2 at t=1, so the curve is smooth across segment joins.
            System.Func<float,float,float,float,float> s=(p0,p1,p2,p3)=>.5f*(2*p1+(-p0+p2)*t+(2*p0-5*p1+4*p2-p3)*t*t+(-p0+3*p1-3*p2+p3)*t*t*t);
            // At the two ends the neighbour indices clamp, which repeats the first or last entry
            // as the outer control point.
            Vector3 a=Profile[Mathf.Max(0,i-1)],b=Profile[i],c=Profile[i+1],d=Profile[Mathf.Min(Profile.Length-1,i+2)];
            // At y=.38 this yields (.39,.32). At y=.14 or lower it yields (0,0), which the .05
            // floor raises.
            return new Vector2(Mathf.Max(.05f,s(a.y,b.y,c.y,d.y)),Mathf.Max(.05f,s(a.z,b.z,c.z,d.z)));
        }
        
        float BodySectionPower(float y){
            // Exponent of the superellipse cross-section: 1 gives an ellipse, and values below 1
            // give a boxier shape.
            return avatar?avatar.TorsoSectionPower(y):.83f;
        }
        
        /// <summary>
        /// Raises |v| to power and keeps the sign of v, so cos and sin can be shaped without losing
        /// the quadrant.
        /// </summary>
        static float SignedPower(float v,float power){return Mathf.Sign(v)*Mathf.Pow(Mathf.Abs(v),power);}
        /// <summary>
        /// Gives the signed-free depth of the surface, grown by extra, at front point (x,y). It
        /// inverts Shell's parameterisation: |x|/R = |cos|^p, so |cos| = t and z = R_z·(√(1−t²))^p.
        /// </summary>
        float Z(float x,float y,float extra=.042f){
            // For themed costumes the offset is shifted so that extra=.075 lands exactly on the
            // costume's outer face. Otherwise fitLift is added, together with a flare that is full
            // at fitBottom and zero at fitTop.
            if(themedDesign>=0)extra=ThemedSurfaceOffset(y)+extra-.075f;else{extra+=fitLift;if(fitFlare>0){float v=Mathf.InverseLerp(fitBottom,fitTop,y);extra+=fitFlare*(1-v)*(1-v);}}
            // Points wider than the grown half-width clamp to t=1 and get z=0. Example: with no
            // avatar, no fit and extra .042, Z(0,.38) = .32+.042 = .362.
            var rr=Body(y);float p=BodySectionPower(y),t=Mathf.Pow(Mathf.Clamp01(Mathf.Abs(x)/(rr.x+extra)),1/p);return (rr.y+extra)*Mathf.Pow(Mathf.Sqrt(Mathf.Max(0,1-t*t)),p);
        }
        Vector3 Front(float x,float y,float extra=.042f){return new Vector3(x,y,Z(x,y,extra));}
        /// <summary>
        /// Builds a thick band of cloth around the body from bottom to top, across the angle range
        /// start..end. The outer layer sits .017 further out than the inner layer, and flare adds
        /// width that fades quadratically from bottom to top.
        /// </summary>
        GameObject Shell(string name,float bottom,float top,Material fabric,float padding=.026f,float flare=0,float start=0,float end=Mathf.PI*2,Transform parent=null)
        {
            // 13 height rows × 57 columns per layer. The constants 57, 684 and 741 used below
            // equal around+1, sides·(around+1) and (sides+1)·(around+1), so they must change
            // together with sides and around.
            var v=new List<Vector3>();var t=new List<int>();int sides=12,around=56;
            for(int layer=0;layer<2;layer++)for(int a=0;a<=sides;a++)for(int k=0;k<=around;k++){
                float f=a/(float)sides,y=Mathf.Lerp(bottom,top,f),u=Mathf.Lerp(start,end,k/(float)around);var rr=Body(y);
                float pad=padding+flare*(1-f)*(1-f)+(layer==0?0.017f:0);
                float p=BodySectionPower(y);
                // Superellipse point: with the default 0..2π range it wraps fully around; at
                // u=3π/2 the sin term is −1, which is the back (−z) side.
                v.Add(new Vector3((rr.x+pad)*SignedPower(Mathf.Cos(u),p),y,(rr.y+pad)*SignedPower(Mathf.Sin(u),p)));
            }
            // Outer quads and inner quads use opposite winding, so each layer faces away from the
            // cloth's middle.
            int inner=741;for(int lat=0;lat<sides;lat++)for(int lon=0;lon<around;lon++){int va=lat*57+lon,vb=va+57,vc=va+1,vd=vb+1;
                t.AddRange(new[]{va,vb,vc,vc,vb,vd,va+inner,vc+inner,vb+inner,vc+inner,vd+inner,vb+inner});
            }
            // Bottom and top rims join outer row 0 and row 12 to the matching inner rows, giving
            // the cloth a visible thickness.
            for(int lon=0;lon<around;lon++){int a=lon,b=684+lon;t.AddRange(new[]{a,a+1,a+inner,a+1,a+1+inner,a+inner});t.AddRange(new[]{b,b+inner,b+1,b+1,b+inner,b+1+inner});}
            // Closes the two side edges at columns 0 and 56. For a partial arc such as a cape,
            // these are the open vertical edges.
            for(int lat=0;lat<sides;lat++)foreach(int edgeColumn in new[]{0,56}){int va=lat*57+edgeColumn,vb=va+57;t.AddRange(new[]{va,va+inner,vb,vb,va+inner,vb+inner});}
            return MeshObject(name,parent?parent:transform,v,t,fabric,false);
        }
        /// <summary>
        /// Lays a thickened polygon onto the front surface, or onto the back surface when back is
        /// set. The outer layer sits at offset+thickness and the inner layer at offset, both
        /// following Z.
        /// </summary>
        void Patch(string name,Vector2[] outline,Material fabric,float offset=.049f,bool back=false,float thickness=.014f)
        {
            // The fill is a fan from the mean of the outline points, so the outline must be seen
            // whole from that point for rings to stay inside it. An empty outline divides by zero
            // length.
            var v=new List<Vector3>();var t=new List<int>();Vector2 center=Vector2.zero;foreach(var p in outline)center+=p;center/=outline.Length;
            // Each edge gets 8 points, so n = 8 × outline length. The rings interpolate from the
            // center to these points and follow the curved surface.
            var dense=new List<Vector2>(outline.Length*8);for(int i=0;i<outline.Length;i++)for(int k=0;k<8;k++)dense.Add(Vector2.Lerp(outline[i],outline[(i+1)%outline.Length],k/8f));
            int n=dense.Count;int rings=9;
            // Per layer: 1 center vertex + 9 rings × n, which is the index offset of the inner
            // layer.
            int inner=1+rings*n;float z=back?-1:1;
            for(int layer=0;layer<2;layer++){
                float d=offset+(layer==0?thickness:0);
                v.Add(new Vector3(center.x,center.y,z*Z(center.x,center.y,d)));
                for(int r=1;r<=rings;r++)for(int i=0;i<n;i++){Vector2 p=Vector2.Lerp(center,dense[i],r/(float)rings);v.Add(new Vector3(p.x,p.y,z*Z(p.x,p.y,d)));}
            }
            for(int i=0;i<n;i++){
                int j=(i+1)%n,a=1+i,b=1+j;t.AddRange(new[]{0,a,b,inner,b+inner,a+inner});
                for(int r=1;r<rings;r++){a=1+(r-1)*n+i;b=1+(r-1)*n+j;int c=a+n,d=b+n;t.AddRange(new[]{a,c,b,b,c,d,a+inner,b+inner,c+inner,b+inner,d+inner,c+inner});}
                // 1+8n is the first vertex of ring 9, the outline itself. This strip joins both
                // layers into the patch's side wall.
                a=1+8*n+i;b=1+8*n+j;t.AddRange(new[]{a,a+inner,b,b,a+inner,b+inner});
            }
            // Shoelace sum, twice the signed area, which is positive for a counterclockwise
            // outline.
            float sum=0;for(int i=0;i<outline.Length;i++){var a=outline[i];var b=outline[(i+1)%outline.Length];sum+=a.x*b.y-b.x*a.y;}
            // A clockwise outline, or a back patch, flips every triangle, and the two cases cancel
            // each other. Outlines can therefore be given in either order and still face outward
            // on both sides.
            if((sum<0)!=back)for(int i=0;i<t.Count;i+=3){int swap=t[i+1];t[i+1]=t[i+2];t[i+2]=swap;}
            MeshObject(name,transform,v,t,fabric,false);
        }
        void Seam(string name,Material material,float width,bool back,params Vector2[] path)
        {
            // Themed pocket stitching sits at .082, just above the pocket patch's outer face at
            // .067+.014.
            var p=new List<Vector3>();float off=themedDesign>=0&&name=="Pocket stitching"?.082f:.071f;Vector2 end;
            // Each path segment gives 8 samples, and the last point is added once below. With a
            // single point the tube has one vertex. An empty path fails on path[-1].
            for(int i=0;i<path.Length-1;i++)for(int k=0;k<8;k++){var q=Vector2.Lerp(path[i],path[i+1],k/8f);p.Add(new Vector3(q.x,q.y,(back?-1:1)*Z(q.x,q.y,off)));}
            end=path[path.Length-1];p.Add(new Vector3(end.x,end.y,(back?-1:1)*Z(end.x,end.y,off)));Tube(transform,name,p,width,material,7);
        }
        /// <summary>
        /// Closed ring of 65 points (first and last coincide) using the same superellipse as Shell.
        /// padding should exceed the shell's padding+.017 for the hem to show outside it.
        /// </summary>
        void Hem(float y,Material material,float padding=.057f,float radius=.009f){var p=new List<Vector3>();var rr=Body(y);float power=BodySectionPower(y);for(int i=0;i<=64;i++){float a=i/64f*Mathf.PI*2;p.Add(new Vector3((rr.x+padding)*SignedPower(Mathf.Cos(a),power),y,(rr.y+padding)*SignedPower(Mathf.Sin(a),power)));}Tube(transform,"Rolled sewn hem",p,radius,material,8);}
        void Button(float x,float y,Material material,float size=.043f)
        {
            // Flattened disc .078 above the body, with its depth fixed at .025 whatever the size.
            Sphere(transform,"Sewn round button",Front(x,y,.078f),new Vector3(size,size,.025f),material,false);
            // Two thread holes at ±12% of size from the center, raised above the button face.
            for(int i=-1;i<=1;i+=2)Sphere(transform,"Button thread hole",Front(x+i*size*.12f,y,themedDesign>=0?.089f:.095f),Vector3.one*.006f,seam,false);
        }
        void Pocket(float x,float y,float width,Material material,bool flap=false){
            // Pentagon whose bottom point dips to y−.06 under a straight top at y+.065. The
            // stitching U below follows it at 43% of the width.
            Patch("Curved sewn pocket",new[]{new Vector2(x-width/2,y+.065f),new Vector2(x+width/2,y+.065f),new Vector2(x+width/2,y-.035f),new Vector2(x,y-.06f),new Vector2(x-width/2,y-.035f)},material,.067f,false,.014f);
            Seam("Pocket stitching",cream,.004f,false,new Vector2(x-width*.43f,y+.04f),new Vector2(x-width*.43f,y-.022f),new Vector2(x,y-.045f),new Vector2(x+width*.43f,y-.022f),new Vector2(x+width*.43f,y+.04f));
            // The optional flap sits at .092, above the pocket's outer face, and covers its top
            // edge.
            if(flap)Patch("Folded pocket flap",new[]{new Vector2(x-width/2,y+.072f),new Vector2(x+width/2,y+.072f),new Vector2(x+width*.42f,y+.028f),new Vector2(x-width*.42f,y+.028f)},material,.092f,false,.014f);
        }
        void Lapels(Material material,bool longLapels=false){
            // Two mirrored quads. longLapels lowers the outer tip from .48 to .36.
            foreach(int s in new[]{-1,1})Patch("Folded collar lapel",new[]{new Vector2(s*.08f,.65f),new Vector2(s*.32f,.60f),new Vector2(s*.2f,longLapels?.36f:.48f),new Vector2(s*.025f,.54f)},material,.076f,false,.024f);
        }
        void Flower(float x,float y,float size,Material petals,bool back=false)
        {
            float s=back?-1:1;
            // Rad2Deg converts radians to degrees, so each petal points along its own angle.
            for(int i=0;i<5;i++){float a=i/5f*Mathf.PI*2,px=x+Mathf.Cos(a)*size*.3f,py=y+Mathf.Sin(a)*size*.3f;Sphere(transform,"Embroidered flower petal",new Vector3(px,py,s*Z(px,py,.084f)),new Vector3(size*.48f,size*.48f,.018f),petals,false).transform.localRotation=Quaternion.Euler(0,0,a*Mathf.Rad2Deg);}            
            // The center sits at .098, above the petals at .084, so it shows on top of where they
            // overlap.
            Sphere(transform,"Flower sewn center",new Vector3(x,y,s*Z(x,y,.098f)),new Vector3(size*.28f,size*.28f,.019f),gold,false);
        }
        void Star(float x,float y,float size,Material material,bool back=false)
        {
            // Ten points alternating tip (radius .5·size) and notch (.23·size), starting straight
            // up at π/2 and stepping 36°. This order is counterclockwise, so a front star needs no
            // flip.
            var outline=new Vector2[10];for(int i=0;i<10;i++){float a=Mathf.PI/2+i*Mathf.PI/5,r=i%2==0?.5f:.23f;outline[i]=new Vector2(x+Mathf.Cos(a)*size*r,y+Mathf.Sin(a)*size*r);}            
            Patch("Raised embroidered star",outline,material,.088f,back,.012f);
        }
        void Sleeve(Material fabric,Material cuff,float length=.15f,float radius=.13f,bool bell=false){foreach(int s in new[]{-1,1}){
            // Without a torso, or without a matching arm child, the target is null and the sleeve
            // stays at this local position.
            var source=torso?torso.Find(s<0?"ArmLeft":"ArmRight"):null;var root=Group(transform,"Articulated tailored sleeve",new Vector3(s*.45f,.43f,.035f));
            sleeves.Add(root);sleeveTargets.Add(source);
            var v=new List<Vector3>();var t=new List<int>();int seg=28,ring=5;
            for(int layer=0;layer<2;layer++)for(int j=0;j<=ring;j++)for(int i=0;i<=seg;i++){
                // Radius changes linearly down the sleeve to 140% (bell) or 88% (taper). The
                // lining is .016 smaller, and depth is squashed to 85%.
                float f=j/(float)ring,a=i/(float)seg*Mathf.PI*2;float rr=radius*(1+(bell?.4f:-.12f)*f)-(layer==0?0:.016f);
                v.Add(new Vector3(Mathf.Cos(a)*rr,.07f-length*f,Mathf.Sin(a)*rr*.85f));
            }
            // 6 rings × 29 points per layer; 145 = 5×29 is the first vertex of the cuff ring.
            int inner=174;
            for(int j=0;j<ring;j++)for(int i=0;i<seg;i++){int a=j*29+i,b=a+29;t.AddRange(new[]{a,a+1,b,a+1,b+1,b,a+inner,b+inner,a+1+inner,a+1+inner,b+inner,b+1+inner});}
            // Only the cuff ring joins lining to outer cloth, and the shoulder end stays open.
            for(int i=0;i<seg;i++){int a=145+i;t.AddRange(new[]{a,a+inner,a+1,a+1,a+inner,a+1+inner});}
            MeshObject("Thick open sleeve and lining",root,v,t,fabric,false);
            // 1.4 and .88 equal the end-ring scale above, so the cuff tube sits on the sleeve's
            // open end.
            var wrist=new List<Vector3>();float wristRadius=radius*(bell?1.4f:.88f);for(int i=0;i<=28;i++){float a=i/28f*Mathf.PI*2;wrist.Add(new Vector3(Mathf.Cos(a)*wristRadius,.07f-length,Mathf.Sin(a)*wristRadius*.85f));}Tube(root,"Folded sleeve cuff",wrist,.014f,cuff,8);
        }}
        void Bow(float y,Material material,bool back=true)
        {
            // Loops default to the back. Their .11 offset and .035 thickness make them stand well
            // clear of the cloth, and the knot sits further out still at .14.
            foreach(int s in new[]{-1,1})Patch("Three dimensional tied bow",new[]{new Vector2(0,y),new Vector2(s*.19f,y+.09f),new Vector2(s*.23f,y-.055f),new Vector2(s*.06f,y-.035f)},material,.11f,back,.035f);
            Sphere(transform,"Bow knot",new Vector3(0,y,(back?-1:1)*Z(0,y,.14f)),new Vector3(.095f,.095f,.07f),material,false);
        }
        void Cape(Material outside,Material lining,bool longCape=true)
        {
            // Both shells are children of flowing, so LateUpdate's sway moves them together. A
            // second call replaces the reference.
            flowing=Group(transform,"Flowing layered cloak",Vector3.zero);
            // Both arcs are centred on 3π/2, the back. The lining's arc, padding and flare are
            // slightly smaller, so it sits inside the outer cloth.
            Shell("Sculpted cape outer cloth",longCape?.16f:.27f,.67f,outside,.065f,.17f,2.8902655f,6.5345125f,flowing);
            Shell("Visible satin inner cape lining",longCape?.175f:.285f,.66f,lining,.057f,.16f,2.9059734f,6.518805f,flowing);
            foreach(int s in new[]{-1,1})Seam("Cape shoulder binding",gold,.013f,false,new Vector2(s*.44f,.6f),new Vector2(s*.25f,.62f),new Vector2(0,.55f));
        }
        void Create(EquipmentItem item)
        {
            cream=Fabric("Warm woven ivory",new Color(1.00f,.97f,.87f),.18f);seam=Fabric("Cocoa stitch",new Color(.39f,.21f,.15f),.18f);
            gold=Fabric("Embroidered gold",new Color(1.00f,.74f,.23f),.35f,.25f);pink=Fabric("Reference strawberry pink cloth",new Color(1f,.55f,.65f),.18f);blue=Fabric("Powder blue cotton",new Color(.43f,.73f,.85f),.18f);
            // Common items with variant 3 or more are themed: variant 3 maps to design 0, and
            // anything above 12 clamps to 9.
            if(item.Rarity==ItemRarity.Common&&item.Variant>=3){BuildThemed(Mathf.Clamp(item.Variant-3,0,9));return;}
            // Example: rarity value 1 with variant 1 gives 1·3+1 = 4, the explorer jacket. A
            // rarity value above 3 gives a design that matches no case, so only the materials are
            // made.
            int design=((int)item.Rarity)*3+Mathf.Clamp(item.Variant,0,2);
            // Only design 0 also lifts decorations by .045. Each flare and height range here
            // equals that design's main Shell flare and height range.
            if(design==0){fitLift=.045f;fitFlare=.018f;fitBottom=.205f;fitTop=.645f;}
            if(design==3){fitFlare=.065f;fitBottom=.170f;fitTop=.650f;}
            if(design==4){fitFlare=.020f;fitBottom=.200f;fitTop=.655f;}
            if(design==5){fitFlare=.075f;fitBottom=.180f;fitTop=.655f;}
            if(design==9){fitFlare=.090f;fitBottom=.155f;fitTop=.660f;}
            if(design==11){fitFlare=.110f;fitBottom=.150f;fitTop=.670f;}
            switch(design)
            {
                case 0:PinkFlowerVest();break;
                case 1:RamenApron();break;
                case 2:SkyOveralls();break;
                case 3:SakuraKimono();break;
                case 4:ExplorerJacket();break;
                case 5:StrawberryRaincoat();break;
                case 6:StarWizardCloak();break;
                case 7:ForestKnight();break;
                case 8:CloudPajamas();break;
                case 9:RoyalCoat();break;
                case 10:RainbowFairy();break;
                case 11:GalaxyRobe();break;
            }
        }
        void PinkFlowerVest(){
            // Pink vest with a white collar, flowers, and cocoa stitching.
            Shell("Short pink flower vest outer cloth",.205f,.645f,pink,.075f,.018f);
            // Each front panel ends .018 from the center line, leaving a thin gap where the
            // placket stitching and buttons run.
            foreach(int s in new[]{-1,1})Patch("Overlapping curved pink vest front",new[]{new Vector2(s*.39f,.62f),new Vector2(s*.12f,.645f),new Vector2(s*.018f,.535f),new Vector2(s*.018f,.228f),new Vector2(s*.28f,.228f),new Vector2(s*.365f,.285f)},pink,.040f,false,.022f);
            Hem(.22f,seam,.112f,.011f);Hem(.635f,cream,.100f,.012f);Lapels(cream);
            Sleeve(pink,cream,.15f,.15f);
            Seam("Vest front placket stitching",cream,.006f,false,new Vector2(.03f,.52f),new Vector2(.03f,.245f));
            Button(0,.445f,cream,.049f);Button(0,.335f,cream,.049f);
            Pocket(-.205f,.37f,.19f,pink);Flower(-.205f,.39f,.14f,cream);Flower(.23f,.505f,.075f,cream);
            Seam("Side tailoring seam",seam,.004f,false,new Vector2(.34f,.29f),new Vector2(.37f,.49f));
        }
        void RamenApron(){
            // Ramen work uniform beneath a large chef apron.
            var uniform=Fabric("Ramen uniform cotton",new Color(.94f,.83f,.65f));var canvas=Fabric("Ramen apron canvas",new Color(1,.94f,.81f));
            Shell("Work uniform beneath apron",.23f,.60f,uniform,.026f);Sleeve(uniform,cream,.14f,.13f);
            Patch("Rounded apron skirt",new[]{new Vector2(-.32f,.50f),new Vector2(.32f,.50f),new Vector2(.34f,.23f),new Vector2(.24f,.19f),new Vector2(-.24f,.19f),new Vector2(-.34f,.23f)},canvas,.062f,false,.014f);
            Patch("Raised apron bib",new[]{new Vector2(-.18f,.63f),new Vector2(.18f,.63f),new Vector2(.23f,.44f),new Vector2(-.23f,.44f)},canvas,.065f,false,.014f);
            // Rear straps use back=true and run from one side's shoulder to the other side's
            // waist, so the two cross.
            foreach(int s in new[]{-1,1}){Seam("Apron shoulder strap",uniform,.025f,false,new Vector2(s*.13f,.64f),new Vector2(s*.30f,.60f));Seam("Crossed rear apron strap",canvas,.025f,true,new Vector2(s*.29f,.60f),new Vector2(-s*.19f,.35f));}
            Hem(.41f,canvas,.071f,.019f);Bow(.39f,canvas,true);Pocket(0,.30f,.32f,canvas);
            Sphere(transform,"Embroidered ramen bowl",Front(0,.535f,.100f),new Vector3(.13f,.062f,.018f),pink,false);Seam("Ramen bowl rim",seam,.006f,false,new Vector2(-.075f,.56f),new Vector2(.075f,.56f));Seam("Chopstick embroidery",gold,.005f,false,new Vector2(.015f,.57f),new Vector2(.063f,.61f));
        }
        void SkyOveralls(){
            // Sky-blue denim bib overalls with gold buttons.
            var denim=Fabric("Sky denim",new Color(.34f,.66f,.82f));var stitching=Fabric("Denim cream stitching",new Color(1,.87f,.56f));
            Shell("Shaped blue overall trousers",.17f,.45f,denim,.035f,.025f);Hem(.19f,stitching,.06f,.009f);
            Patch("Overall chest bib",new[]{new Vector2(-.22f,.6f),new Vector2(.22f,.6f),new Vector2(.25f,.37f),new Vector2(-.25f,.37f)},denim,.063f,false,.014f);
            foreach(int s in new[]{-1,1}){Seam("Wide suspender strap",denim,.031f,false,new Vector2(s*.17f,.57f),new Vector2(s*.29f,.66f));Seam("Rear crossed suspenders",denim,.026f,true,new Vector2(s*.28f,.64f),new Vector2(-s*.18f,.40f));Button(s*.17f,.565f,gold,.047f);Seam("Trouser stitched leg",stitching,.005f,false,new Vector2(s*.10f,.36f),new Vector2(s*.16f,.19f));}
            Pocket(0,.47f,.20f,denim);Pocket(-.24f,.30f,.13f,denim);Pocket(.24f,.30f,.13f,denim);Seam("Bib top double seam",stitching,.005f,false,new Vector2(-.20f,.59f),new Vector2(.2f,.59f));
        }
        void SakuraKimono(){
            // Pink wrapped kimono, white collar, plum obi and bow, embroidered flowers.
            var kimono=Fabric("Sakura silk",new Color(.99f,.67f,.77f),.29f);var obi=Fabric("Plum obi",new Color(.65f,.29f,.45f));
            Shell("Thick wrapped kimono",.17f,.65f,kimono,.035f,.065f);Sleeve(kimono,cream,.24f,.16f,true);
            // The first collar strip bends through three points down to the hip, and the second
            // stops at the chest, so the wrap reads as overlapping.
            Seam("Crossed white kimono collar",cream,.027f,false,new Vector2(-.34f,.64f),new Vector2(.12f,.43f),new Vector2(.26f,.25f));Seam("Overlapping kimono collar",cream,.024f,false,new Vector2(.34f,.64f),new Vector2(-.12f,.43f));
            // The obi padding of .080 exceeds the kimono's, and its gold edge hems at .104 sit
            // outside both.
            Shell("Wide three dimensional obi sash",.36f,.445f,obi,.080f,0,0,Mathf.PI*2);Hem(.365f,gold,.104f,.008f);Hem(.44f,gold,.104f,.008f);Bow(.405f,obi);
            Flower(-.24f,.28f,.12f,cream);Flower(.27f,.52f,.10f,cream);Flower(.16f,.24f,.065f,cream);Flower(-.21f,.50f,.085f,cream,true);
        }
        void ExplorerJacket(){
            // Chiikawa explorer green jacket with tan trim, pockets, and a tan waist belt with a gold buckle.
            var coat=Fabric("Explorer sage canvas",new Color(.46f,.65f,.50f));
            var tan=Fabric("Explorer tan leather",new Color(.61f,.37f,.20f));
            Shell("Structured explorer jacket",.20f,.655f,coat,.038f,.020f);Sleeve(coat,tan,.19f,.14f);Lapels(cream,true);Hem(.21f,tan,.07f,.009f);
            Patch("Cream shirt placket",new[]{new Vector2(-.07f,.56f),new Vector2(.07f,.56f),new Vector2(.07f,.22f),new Vector2(-.07f,.22f)},cream,.059f,false,.014f);
            // Each side gets two flapped pockets and one gold button, mirrored by s.
            foreach(int s in new[]{-1,1}){Pocket(s*.25f,.35f,.18f,coat,true);Pocket(s*.28f,.53f,.14f,coat,true);Button(s*.16f,.46f,gold,.032f);}
            Shell("Utility waist belt",.255f,.30f,tan,.075f);Patch("Utility belt buckle",new[]{new Vector2(-.065f,.305f),new Vector2(.065f,.305f),new Vector2(.065f,.25f),new Vector2(-.065f,.25f)},gold,.108f,false,.014f);
            Seam("Back jacket tailoring seam",tan,.005f,true,new Vector2(0,.62f),new Vector2(0,.24f));
        }
        void StrawberryRaincoat(){
            // Red waterproof tunic with white piping, fruit fabric, and green leaves.
            Material rain=Fabric("Strawberry waterproof cloth",new Color(.98f,.40f,.51f),.40f),leaf=Fabric("Strawberry leaf",new Color(.32f,.64f,.37f));
            Shell("Flared strawberry raincoat",.18f,.655f,rain,.040f,.075f);Sleeve(rain,cream,.20f,.14f,true);Lapels(cream);Hem(.19f,cream,.120f,.015f);
            // Hood arc .95π..2.05π is centred on the back, above the shoulders.
            Shell("Folded rain hood at back",.61f,.76f,rain,.06f,.025f,Mathf.PI*.95f,Mathf.PI*2.05f);Seam("Raincoat zipper piping",cream,.009f,false,new Vector2(0,.55f),new Vector2(0,.22f));foreach(float y in new[]{.48f,.39f,.30f})Button(.045f,y,gold,.032f);
            foreach(int s in new[]{-1,1}){Pocket(s*.25f,.32f,.19f,rain,true);Flower(s*.25f,.34f,.055f,cream);Patch("Strawberry leaf applique",new[]{new Vector2(s*.25f-.035f,.39f),new Vector2(s*.25f,.43f),new Vector2(s*.25f+.035f,.39f)},leaf,.104f,false,.014f);}
        }
        void StarWizardCloak(){
            // Navy cloak, gold stars, round buttons, ivory under-robe.
            Material robe=Fabric("Midnight velvet cloak",new Color(.24f,.25f,.54f)),goldcloth=Fabric("Golden cloak lining",new Color(.96f,.69f,.30f),.33f);
            // The cape is built before the sleeves, so the sleeve roots are added after the
            // flowing group.
            Shell("Ivory wizard tunic",.20f,.59f,cream,.026f);Cape(robe,goldcloth);Sleeve(robe,gold,.20f,.14f,true);
            Star(-.25f,.55f,.12f,gold);Star(.25f,.55f,.12f,gold);Button(0,.535f,gold,.065f);
            foreach(var p in new[]{new Vector2(-.23f,.32f),new Vector2(.19f,.45f),new Vector2(.12f,.25f)})Star(p.x,p.y,.095f,gold,true);
            Seam("Cloak tied cord",gold,.009f,false,new Vector2(-.23f,.57f),new Vector2(0,.50f),new Vector2(.23f,.57f));
        }
        void ForestKnight(){
            // Steel armor with gold trim and a gold shield crest bearing a green leaf.
            Material steel=Fabric("Soft forest steel",new Color(.62f,.76f,.70f),.35f,.34f),green=Fabric("Knight green undersuit",new Color(.24f,.46f,.35f));
            Shell("Knight quilted undersuit",.18f,.63f,green,.035f);Sleeve(steel,gold,.17f,.16f);
            Shell("Curved breastplate",.35f,.62f,steel,.065f);Hem(.355f,gold,.095f,.012f);
            // Three bands step up by .047 but are .065 tall, so they overlap. The lower bands use
            // larger padding (.088, .079, .070), so each lies over the one above.
            for(int i=0;i<3;i++){float y=.20f+i*.047f;Shell("Overlapping articulated armor skirt",y,y+.065f,steel,.07f+(2-i)*.009f,.025f);Hem(y+.003f,gold,.105f,.006f);}
            Patch("Raised forest shield crest",new[]{new Vector2(-.10f,.56f),new Vector2(.10f,.56f),new Vector2(.09f,.43f),new Vector2(0,.38f),new Vector2(-.09f,.43f)},gold,.112f,false,.014f);
            Patch("Embossed green leaf",new[]{new Vector2(0,.53f),new Vector2(.055f,.48f),new Vector2(0,.415f),new Vector2(-.055f,.48f)},green,.133f,false,.014f);
            foreach(int s in new[]{-1,1})Seam("Armor shoulder brass binding",gold,.012f,false,new Vector2(s*.4f,.60f),new Vector2(s*.31f,.46f));
        }
        void CloudPajamas(){
            // Blue and cream night set with rounded collar, pink buttons, and cloud dots.
            var blueCloth=Fabric("Cloud blue pajamas",new Color(.63f,.82f,.93f));
            Shell("Soft cloud pajama suit",.18f,.64f,blueCloth,.045f);Sleeve(blueCloth,cream,.19f,.135f);Lapels(cream);Hem(.19f,cream,.075f,.014f);
            Seam("Pajama front piping",cream,.007f,false,new Vector2(0,.55f),new Vector2(0,.22f));for(int i=0;i<3;i++)Button(.025f,.48f-i*.105f,pink,.035f);
            Pocket(-.23f,.44f,.17f,blueCloth);
            // Each cloud is three spheres spaced .031 apart, and the middle one is raised .015.
            foreach(var p in new[]{new Vector2(.24f,.36f),new Vector2(-.20f,.27f),new Vector2(.26f,.54f)})for(int i=-1;i<=1;i++)Sphere(transform,"Puffy cloud embroidery",Front(p.x+i*.031f,p.y+(i==0?.015f:0),.095f),new Vector3(.073f,.049f,.020f),cream,false);
            Seam("Pajama back sewn seam",cream,.004f,true,new Vector2(0,.60f),new Vector2(0,.22f));
        }
        void RoyalCoat(){
            // Ruby royal coat and cape, furred collar, gold braid, ivory cape lining.
            Material wool=Fabric("Royal ruby wool",new Color(.66f,.16f,.27f)),fur=Fabric("Ivory royal fur",new Color(1,.96f,.83f));
            Shell("Royal long tailored coat",.155f,.66f,wool,.052f,.090f);Sleeve(wool,gold,.21f,.15f);Lapels(fur,true);Cape(wool,cream,false);Hem(.17f,gold,.140f,.015f);
            foreach(int s in new[]{-1,1})for(int i=0;i<3;i++)Button(s*.120f,.51f-i*.11f,gold,.046f);
            foreach(int s in new[]{-1,1}){Pocket(s*.28f,.29f,.16f,wool,true);Seam("Gold officer braid",gold,.012f,false,new Vector2(s*.41f,.60f),new Vector2(s*.2f,.54f),new Vector2(s*.14f,.48f));}
            // Five fur tufts per side, stepping outward and slightly down along the collar line.
            for(int s=-1;s<=1;s+=2)for(int i=0;i<5;i++)Sphere(transform,"Royal collar fur tuft",Front(s*(.14f+i*.047f),.61f-i*.013f,.09f),new Vector3(.085f,.08f,.045f),fur,false);
            Star(0,.43f,.15f,gold,true);
        }
        void RainbowFairy(){
            // Layered pink/teal/yellow fantasy bodice and skirt with fairy wings.
            var silk=Fabric("Fairy silk bodice",new Color(.67f,.91f,.83f),.33f);
            Shell("Fitted fairy bodice",.30f,.63f,silk,.043f);Lapels(cream);Sleeve(silk,cream,.12f,.12f);
            var colors=new[]{new Color(1,.57f,.66f),new Color(1,.78f,.43f),new Color(.96f,.92f,.54f),new Color(.61f,.87f,.68f),new Color(.52f,.77f,.96f),new Color(.78f,.63f,.94f)};
            // Twelve petals 30° apart, each spanning .6 rad, so neighbours overlap. Alternate
            // petals end .025 higher, and colours repeat every six.
            for(int i=0;i<12;i++){float a=i/12f*Mathf.PI*2;var cloth=Fabric("Layered fairy petal "+i,colors[i%6],.30f);Shell("Sculpted flared petal skirt",.18f+i%2*.025f,.39f,cloth,.080f,.13f,a-.30f,a+.30f);}
            Hem(.41f,gold,.08f,.011f);Flower(0,.45f,.12f,pink);Bow(.47f,cream);
            // The wings are back patches, with a large offset (.17) so they stand out from the
            // shoulders.
            foreach(int s in new[]{-1,1}){Patch("Thick translucent-shaped fairy wing",new[]{new Vector2(s*.12f,.55f),new Vector2(s*.35f,.77f),new Vector2(s*.49f,.68f),new Vector2(s*.43f,.48f),new Vector2(s*.18f,.40f)},blue,.17f,true,.03f);Seam("Fairy wing raised vein",cream,.009f,true,new Vector2(s*.14f,.48f),new Vector2(s*.37f,.66f));}
        }
        void GalaxyRobe(){
            // Teal, purple and periwinkle cosmic robe with gold stars.
            Material cloth=Fabric("Galaxy midnight satin",new Color(.23f,.18f,.43f),.31f),lining=Fabric("Galaxy blue lining",new Color(.31f,.64f,.75f),.35f);
            Shell("Bell-shaped galaxy robe",.15f,.67f,cloth,.045f,.11f);Sleeve(cloth,gold,.25f,.15f,true);Hem(.17f,gold,.15f,.014f);
            Cape(cloth,lining,false);
            foreach(int s in new[]{-1,1})Patch("Woven celestial stole",new[]{new Vector2(s*.08f,.64f),new Vector2(s*.22f,.61f),new Vector2(s*.23f,.23f),new Vector2(s*.12f,.19f)},lining,.083f,false,.014f);
            Star(0,.56f,.14f,gold);Star(-.27f,.36f,.09f,gold);Star(.28f,.29f,.075f,gold);Star(0,.31f,.07f,cream,true);
            Seam("Embroidered constellation",gold,.005f,false,new Vector2(-.28f,.35f),new Vector2(-.13f,.28f),new Vector2(.03f,.37f),new Vector2(.26f,.30f));
            // Buttons mark the two inner points of the constellation seam as stars.
            foreach(var p in new[]{new Vector2(-.13f,.28f),new Vector2(.03f,.37f)})Button(p.x,p.y,cream,.019f);
        }
        void LateUpdate(){
            // Copies world position and rotation, not local ones, so the sleeves follow the arm
            // wherever the arm moves in the hierarchy. Destroyed or missing entries are skipped.
            for(int i=0;i<sleeves.Count;i++)if(sleeves[i]&&sleeveTargets[i]){sleeves[i].position=sleeveTargets[i].position;sleeves[i].rotation=sleeveTargets[i].rotation;}
            // The x-sway amplitude grows from .8° at rest to 3.3° at speed 4.2 or more. Example:
            // speed 2.1 gives move .5 and an amplitude of 2.05°. Without a player the amplitude
            // stays at .8°.
            if(flowing){float move=player?Mathf.Clamp01(player.Speed/4.2f):0f;flowing.localRotation=Quaternion.Euler(Mathf.Sin(Time.time*3.4f)*(.8f+move*2.5f),0,Mathf.Sin(Time.time*2.2f)*.7f);}
        }
        float ThemedSurfaceOffset(float y){
            // Reproduces a Shell's outer face: padding plus the outer layer's .017 plus
            // flare·(1−t)². Each branch below uses the same numbers as the matching costume's
            // Shell calls.
            float Ease(float bottom,float top,float padding,float flare){
                float t=Mathf.InverseLerp(bottom,top,y);return padding+.017f+flare*(1-t)*(1-t);
            }
            // Example for a pajama at y=.19: t≈.068 gives .059+.017+.02·.868 ≈ .0934.
            if(themedDesign<=3)return Ease(.16f,.60f,.059f,.020f);
            if(themedDesign==4||themedDesign==9)return Ease(themedDesign==4?.15f:.16f,.60f,.065f,.025f);
            if(themedDesign<=7){
                float off=Ease(.30f,.60f,.059f,.018f);
                // Below the waist the flared skirt widens the surface.
                if(y<=.43f)off=Mathf.Max(off,Ease(.17f,.43f,.060f,.150f));
                return off;
            }
            // Santa's coat, plus its fur hem band (.17–.25) and belt (.34–.40). The belt has no
            // flare, so its face is the constant .10+.017.
            float santa=Ease(.16f,.60f,.068f,.065f);
            if(y>=.17f&&y<=.25f)santa=Mathf.Max(santa,Ease(.17f,.25f,.110f,.035f));
            if(y>=.34f&&y<=.40f)santa=Mathf.Max(santa,.117f);
            return santa;
        }
        void ThemeRaisedSeam(string name,Material material,float lift,params Vector2[] path)
        {
            // Each segment takes 9 samples including both ends, so joints repeat a point. The seam
            // rides at .075+lift, which in themed mode is lift above the costume face.
            var v=new List<Vector3>();for(int i=0;i<path.Length-1;i++)for(int j=0;j<=8;j++){var p=Vector2.Lerp(path[i],path[i+1],j/8f);v.Add(Front(p.x,p.y,.075f+lift));}            
            Tube(transform,name,v,.006f,material,8);
        }
        static Color ThemeCloth(int design){
            // Cloth colours for the ten themed Common costumes
            switch(design){case 0:case 5:return new Color(1f,.67f,.75f);case 1:case 6:return new Color(.57f,.80f,.90f);case 2:case 7:return new Color(1f,.88f,.51f);case 3:return new Color(.63f,.85f,.69f);case 4:return new Color(.69f,.45f,.28f);case 8:return new Color(.84f,.19f,.25f);default:return new Color(.72f,.48f,.28f);}
        }
        void BuildThemed(int design)
        {
            // themedDesign must be set before the suit is built, because Z, Seam and Button read
            // it. The fit fields are cleared, since themed Z does not use them.
            var cloth=Fabric("Themed soft woven cloth",ThemeCloth(design));themedDesign=design;fitLift=0;fitFlare=0;fitBottom=.16f;fitTop=.60f;
            // The ranges here match ThemedSurfaceOffset's branches: 0–3 pajama, 4 raccoon, 5–7
            // fairy, 8 Santa and 9 reindeer.
            if(design<=3)PajamaSuit(cloth);else if(design==4)RaccoonSuit(cloth);else if(design<=7)FairySuit(cloth);else if(design==8)SantaSuit(cloth);else ReindeerSuit(cloth);
        }
        void PajamaSuit(Material cloth){
            // Real pajama set with white piping and a warm button placket.
            Shell("Padded one-piece pajama body",.16f,.60f,cloth,.059f,.02f);Sleeve(cloth,cream,.20f,.15f);
            // The hem is placed .002 outside the suit's computed face at that height.
            Hem(.19f,cream,ThemedSurfaceOffset(.19f)+.002f,.012f);
            Seam("Pajama front opening",seam,.006f,false,new Vector2(0,.58f),new Vector2(0,.23f));
            foreach(float y in new[]{.54f,.41f,.28f})Button(0,y,cream,.052f);
            Pocket(-.27f,.43f,.16f,cloth);
            foreach(int s in new[]{-1,1})Seam("Pajama ankle pleat",cream,.005f,false,new Vector2(s*.13f,.22f),new Vector2(s*.16f,.30f));
            // A negated Z puts the tail on the back surface.
            Sphere(transform,"Pajama little round tail",new Vector3(0,.30f,-Z(0,.30f,.10f)),new Vector3(.19f,.18f,.15f),cloth,false);
        }
        void RaccoonSuit(Material cloth){
            // Fluffy rounded raccoon suit: brown fur, cream oval belly and a banded tail.
            Material cream=Fabric("Raccoon cream belly",new Color(1,.91f,.72f)),mask=Fabric("Raccoon dark tail rings",new Color(.35f,.20f,.12f));
            Shell("Soft brown raccoon romper",.15f,.60f,cloth,.065f,.025f);Sleeve(cloth,cloth,.14f,.15f);
            // A 32-point ellipse, .31 wide and .19 tall, centred at height .37. Its
            // counterclockwise order needs no flip.
            var belly=new Vector2[32];for(int i=0;i<belly.Length;i++){float a=i*Mathf.PI*2/belly.Length;belly[i]=new Vector2(Mathf.Cos(a)*.31f,.37f+Mathf.Sin(a)*.19f);}
            Patch("Large oval cream raccoon tummy",belly,cream,.075f,false,.018f);
            // Two crossing stitches form the belly button.
            ThemeRaisedSeam("Raccoon belly button first stitch",mask,.022f,new Vector2(-.024f,.32f),new Vector2(.024f,.28f));
            ThemeRaisedSeam("Raccoon belly button second stitch",mask,.022f,new Vector2(-.024f,.28f),new Vector2(.024f,.32f));
            var tail=Group(transform,"Soft striped raccoon ring tail",new Vector3(.22f,.27f,-.35f));
            for(int i=0;i<6;i++){
                // Band i covers the fraction i/6..(i+1)/6 of one arched curve, so adjacent bands
                // meet end to end. The radius shrinks 3.5% per band.
                var path=new List<Vector3>();for(int j=0;j<=5;j++){float f=(i+j/5f)/6f;path.Add(new Vector3(f*.84f,-.025f+Mathf.Sin(f*Mathf.PI)*.065f,-f*.16f));}
                Tube(tail,"Alternating sewn raccoon tail band",path,.12f*(1-i*.035f),i%2==0?cloth:mask,18);
            }
            // Placed at the curve's end point (f=1), capping the last band.
            Sphere(tail,"Rounded raccoon tail tip",new Vector3(.84f,-.025f,-.16f),new Vector3(.20f,.20f,.20f),mask,false);
            Button(0,.56f,cream,.044f);
        }
        void FairySuit(Material cloth){
            // Bodice, gold button, scalloped flared fairy skirt and two layered back wings.
            Shell("Fairy fitted bodice",.30f,.60f,cloth,.059f,.018f);
            Shell("Flared scalloped fairy skirt",.17f,.43f,cloth,.060f,.15f);
            Sleeve(cloth,cream,.095f,.14f,true);
            // The height follows cos(8a), giving eight scallops. Each point uses the themed face
            // at its own height plus .002.
            var v=new List<Vector3>();for(int i=0;i<=96;i++){float a=i*Mathf.PI*2/96,y=.19f+Mathf.Cos(a*8)*.012f;var b=Body(y);float r=ThemedSurfaceOffset(y)+.002f;float p=BodySectionPower(y);v.Add(new Vector3((b.x+r)*SignedPower(Mathf.Cos(a),p),y,(b.y+r)*SignedPower(Mathf.Sin(a),p)));}
            Tube(transform,"Soft scalloped fairy hem piping",v,.018f,cream,8);
            foreach(int s in new[]{-1,1}){
                Patch("Rounded white fairy collar",new[]{new Vector2(0,.59f),new Vector2(s*.37f,.55f),new Vector2(s*.29f,.48f),new Vector2(s*.1f,.49f)},cream,.075f,false,.022f);
                // The wing group is anchored on the back surface at shoulder height, and its
                // children are offset from there.
                var w=Group(transform,"Little layered fairy wings",new Vector3(s*.43f,.51f,-Z(s*.43f,.51f,.08f)));
                Sphere(w,"Upper soft fairy wing",new Vector3(s*.12f,.12f,-.01f),new Vector3(.37f,.34f,.080f),cream,false).transform.localRotation=Quaternion.Euler(0,0,s*-32);
                Sphere(w,"Lower soft fairy wing",new Vector3(s*.12f,-.08f,-.01f),new Vector3(.30f,.24f,.080f),cream,false).transform.localRotation=Quaternion.Euler(0,0,s*30);
                Tube(w,"Fairy wing embroidered vein",new[]{new Vector3(0,-.04f,-.09f),new Vector3(s*.12f,.12f,-.09f),new Vector3(s*.20f,.20f,-.08f)},.007f,cloth,7);
            }
            Button(0,.51f,gold,.054f);
            Flower(-.29f,.34f,.10f,cream);Flower(.27f,.29f,.08f,cream);
        }
        void SantaSuit(Material cloth){
            // Short red Santa coat, thick white fur placket, white hem and rounded gold buckle belt.
            Material fur=Fabric("Santa fluffy ivory trim",new Color(1,.985f,.94f)),leather=Fabric("Santa dark cocoa belt",new Color(.26f,.16f,.13f));
            Shell("Red short Santa coat",.16f,.60f,cloth,.068f,.065f);Sleeve(cloth,fur,.21f,.16f);
            Shell("Santa white fur hem",.17f,.25f,fur,.11f,.035f);
            Patch("Santa thick front fur placket",new[]{new Vector2(-.055f,.59f),new Vector2(.055f,.59f),new Vector2(.06f,.24f),new Vector2(-.06f,.24f)},fur,.075f,false,.025f);
            Shell("Santa tailored waist belt",.34f,.40f,leather,.10f);
            RoundedBox(transform,"Santa rounded gold buckle",Front(0,.37f,.095f),new Vector3(.16f,.115f,.045f),gold,false);
            RoundedBox(transform,"Santa buckle hollow center",Front(0,.37f,.108f),new Vector3(.094f,.058f,.022f),leather,false);
            ThemeFrontBow(.56f,gold);
            // Fifteen tufts on a plain ellipse .13 outside the body, ignoring the section power,
            // around the fur hem.
            for(int i=0;i<15;i++){float a=i*Mathf.PI*2/15;var b=Body(.21f);Sphere(transform,"Santa soft hem fur tuft",new Vector3(Mathf.Cos(a)*(b.x+.13f),.21f,Mathf.Sin(a)*(b.y+.13f)),new Vector3(.10f,.09f,.085f),fur,false);}
        }
        void ReindeerSuit(Material cloth){
            // Brown suit with a cream oval tummy, light back spots and a little cream tail.
            var belly=Fabric("Reindeer warm cream tummy",new Color(1,.89f,.67f));
            Shell("Honey brown reindeer suit",.16f,.60f,cloth,.065f,.025f);Sleeve(cloth,belly,.15f,.15f);
            var oval=new Vector2[28];for(int i=0;i<oval.Length;i++){float a=i*Mathf.PI*2/oval.Length;oval[i]=new Vector2(Mathf.Cos(a)*.28f,.39f+Mathf.Sin(a)*.20f);}
            Patch("Reindeer light oval chest",oval,belly,.075f,false,.020f);ThemeFrontBow(.56f,gold);
            // Three spots per side, stepping outward and down, projected onto the back with a
            // negated Z.
            foreach(int s in new[]{-1,1})for(int i=0;i<3;i++)Sphere(transform,"Small reindeer back spot",new Vector3(s*(.20f+i*.06f),.57f-i*.065f,-Z(s*(.20f+i*.06f),.57f-i*.065f,.082f)),new Vector3(.045f,.055f,.02f),belly,false);
            Sphere(transform,"Little reindeer tail",new Vector3(0,.32f,-Z(0,.32f,.11f)),new Vector3(.18f,.15f,.2f),belly,false);
        }
        void ThemeFrontBow(float y,Material material)
        {
            // Two mirrored loops at the front, with the knot at .105 above both.
            foreach(int s in new[]{-1,1})Patch("Costume folded bow loop",new[]{new Vector2(s*.03f,y),new Vector2(s*.17f,y+.07f),new Vector2(s*.18f,y-.07f),new Vector2(s*.03f,y-.025f)},material,.075f,false,.033f);
            Sphere(transform,"Costume soft bow knot",Front(0,y,.105f),new Vector3(.075f,.085f,.055f),material,false);
        }
    }
}
