/*
 * Builds a two-layer draped cape mesh around a character's torso, trims it with tube edges, fur
 * tufts and a gold cord and bow, and sways it slightly each frame. Build creates the host object,
 * finds the nearest Chiikawa3DCharacter at or above the parent, and then calls Create. Create
 * samples the torso shape through Radii for every vertex so the cloth follows the body, and falls
 * back to a fixed ellipse when no character is found. Every generated piece is parented under
 * clothRoot, which LateUpdate rotates as one unit.
 */
using UnityEngine;

namespace ChiikawaAdventure
{
    /// <summary>
    /// クリスマス限定装備の柔らかい立体ケープモデル。
    /// </summary>
    public sealed class ChiikawaCapeModel : ChiikawaGearPiece
    {
        /// <summary>
        /// Parent of every generated piece; it stays null until Create runs, and LateUpdate does
        /// nothing while it is null.
        /// </summary>
        private Transform clothRoot;
        /// <summary>
        /// Null when the cape is not under a character; Radii and the cord depth then use fixed
        /// fallbacks.
        /// </summary>
        private Chiikawa3DCharacter avatar;

        /// <summary>
        /// Returns null and creates nothing when the parent is missing or the item is null. The
        /// avatar is looked up before Create because Create reads it for every vertex.
        /// </summary>
        public static GameObject Build(Transform parent, EquipmentItem item)
        {
            if (!parent || item == null) return null;
            GameObject root = new GameObject("Soft 3D cape · " + item.Name);
            // Passing false keeps the new root at the parent's local origin, so all cape
            // coordinates are in the parent's space.
            root.transform.SetParent(parent, false);
            ChiikawaCapeModel cape = root.AddComponent<ChiikawaCapeModel>();
            cape.avatar = parent.GetComponentInParent<Chiikawa3DCharacter>();
            cape.Create();
            return root;
        }

        /// <summary>
        /// Returns the torso's side-to-side half-width (x) and front-to-back half-depth (y of the
        /// result) at height y; the cloth is offset outward from this ellipse.
        /// </summary>
        private Vector2 Radii(float y)
        {
            return avatar ? avatar.TorsoSurfaceRadii(y) : new Vector2(.52f, .39f);
        }

        private void Create()
        {
            Material outer = Fabric("Christmas cape red velvet", new Color(.81f, .16f, .23f), .18f, 0f);
            Material lining = Fabric("Christmas cape fluffy white lining", new Color(1f, .985f, .94f), .18f, 0f);
            Material gold = Fabric("Christmas cape gold bow", new Color(1f, .76f, .25f), .27f, .12f);
            clothRoot = Group(transform, "Soft draping Christmas cape", Vector3.zero);

            // 外面と裏地は別々の素材で描く。
            const int rows = 18, columns = 72;
            var vertices = new System.Collections.Generic.List<Vector3>();
            var indices = new System.Collections.Generic.List<int>();
            // Both layers use the same 19 by 73 vertex grid, 1387 vertices each and 2774 in all;
            // side 1 is the lining.
            for (int side = 0; side < 2; side++)
            {
                for (int z = 0; z <= rows; z++)
                for (int x = 0; x <= columns; x++)
                {
                    // Row 0 is the collar at height .8 and the last row is the hem at .22.
                    float rowAmount = z / (float)rows;
                    // Columns sweep from 0.38π to 1.62π around the back, leaving a 0.76π gap
                    // centred on angle 0 (+z) as the open front.
                    float angle = Mathf.Lerp(Mathf.PI * .38f, Mathf.PI * 1.62f, x / (float)columns);
                    float baseY = Mathf.Lerp(.8f, .22f, rowAmount);
                    Vector2 baseRadii = Radii(baseY);
                    const float inset = .1f;
                    // The flare grows with the square of the row, from .1 at the collar to .34 at
                    // the hem; the lining sits .025 further in so the two layers stay apart.
                    float outset = inset + .24f * rowAmount * rowAmount - side * .025f;
                    // The ripple amplitude scales with the row, so the collar stays smooth and
                    // folds appear toward the hem.
                    float wave = Mathf.Sin(angle * 10f) * .012f * rowAmount;
                    Vector3 surfacePoint = new Vector3(
                        Mathf.Sin(angle) * (baseRadii.x + outset + wave), baseY + Mathf.Sin(angle * 7f) * .012f * rowAmount, Mathf.Cos(angle) * (baseRadii.y + outset + wave));
                    vertices.Add(surfacePoint);

                    // The last row and column only supply vertices; each quad is emitted from its
                    // lower-left corner.
                    if (z == rows || x == columns) continue;
                    int row = z * (columns + 1);
                    // Offsets by one whole side of vertices, so lining triangles point into the
                    // second half of the list.
                    int index = side * (rows + 1) * (columns + 1) + row + x;
                    // The lining lists each quad's corners in the opposite order, reversing its
                    // triangles' facing relative to the outer layer.
                    int[] face = side == 0
                        ? new[] { index, index + columns + 1, index + 1, index + 1, index + columns + 1, index + columns + 2 }
                        : new[] { index, index + 1, index + columns + 1, index + 1, index + columns + 2, index + columns + 1 };
                    indices.AddRange(face);
                }
            }
            int sideVertexCount = (rows + 1) * (columns + 1);
            var outsideIndices = new System.Collections.Generic.List<int>();
            var insideIndices = new System.Collections.Generic.List<int>();
            // All three corners of a triangle belong to one side, so the first index alone decides
            // which submesh it joins.
            for (int i = 0; i < indices.Count; i += 3)
                (indices[i] < sideVertexCount ? outsideIndices : insideIndices).AddRange(new[] { indices[i], indices[i + 1], indices[i + 2] });
            MeshObject("Velvet outside of Christmas cape", clothRoot, vertices, outsideIndices, outer, false);
            MeshObject("Ivory cape inner lining", clothRoot, vertices, insideIndices, lining, false);

            // 外周に見える厚みで、立体的な巻き毛のフチを作る。
            var hem = new System.Collections.Generic.List<Vector3>();
            // Hem points come from the bottom row of the outer layer.
            const int hemRow = rows;
            for (int x = 0; x <= columns; x++)
                hem.Add(vertices[hemRow * (columns + 1) + x]);
            Tube(clothRoot, "Cape fluffy curved bottom hem", hem, .034f, lining, 10);
            // Columns 0 and 72 are the two front edges of the opening.
            foreach (int edge in new[] { 0, columns })
            {
                var opening = new System.Collections.Generic.List<Vector3>();
                for (int z = 0; z <= rows; z++) opening.Add(vertices[z * (columns + 1) + edge]);
                Tube(clothRoot, "Cape fluffy open front edge", opening, .032f, lining, 10);
            }
            // Every fourth hem point gets a tuft, which gives 19 tufts across the 73 hem points.
            for (int i = 0; i < hem.Count; i += 4)
                Sphere(clothRoot, "Cape small fur hem tuft", hem[i], new Vector3(.085f, .065f, .07f), lining, false);

            // 左右の前端は開いた布端のまま、紐と金色の蝶結びだけで連結して見せる。
            // フード付き衣装があるときは、隠れないよう結び目を手前へ出す。
            float headGap = avatar && avatar.GetComponentInChildren<ChiikawaOutfitModel>() ? .125f : .035f;
            // Torso depth at the bow's height, pushed forward by the gap; the knot itself sits a
            // further .018 forward.
            float headRadiusZ = Radii(.73f).y + headGap;
            Vector3 bowCenter = new Vector3(0f, .73f, headRadiusZ + .018f);
            foreach (int edge in new[] { 0, columns })
            {
                // vertices[edge] is the collar-row vertex of the outer layer at that front edge.
                Vector3 fromSurface = vertices[edge];
                var cord = new System.Collections.Generic.List<Vector3>();
                // The 25 points run in a straight line from the collar to the knot before each one
                // is pushed forward.
                for (int step = 0; step <= 24; step++)
                {
                    float amount = step / 24f;
                    Vector3 point = Vector3.Lerp(fromSurface, bowCenter, amount);
                    Vector2 headRadii = Radii(point.y);
                    float power = avatar ? avatar.TorsoSectionPower(point.y) : 1f;
                    // The cross-section is treated as a superellipse with exponent power, widened
                    // by the gap. With power 1 it is a plain ellipse: at x = 0 the depth is the
                    // full front radius plus the gap, and it falls to 0 at the side radius.
                    float lateralAmount = Mathf.Pow(Mathf.Clamp01(Mathf.Abs(point.x) / (headRadii.x + headGap)), 1f / power);
                    float frontDepth = (headRadii.y + headGap) * Mathf.Pow(Mathf.Sqrt(Mathf.Max(0f, 1f - lateralAmount * lateralAmount)), power);
                    // 紐が胴体表面に沈まないよう、表面の奥行より手前に保つ。
                    point.z = Mathf.Max(point.z, frontDepth);
                    cord.Add(point);
                }
                Tube(clothRoot, "Connected gold cape fastening cord", cord, .017f, gold, 10);
            }
            // Two loops are mirrored across x = 0, each tilted 18 degrees with the opposite sign.
            foreach (int side in new[] { -1, 1 })
                Sphere(clothRoot, "Christmas cape gold bow loop", new Vector3(side * .095f, .73f, headRadiusZ), new Vector3(.17f, .13f, .055f), gold, false).transform.localRotation = Quaternion.Euler(0f, 0f, -side * 18f);
            Sphere(clothRoot, "Christmas cape bow knot", bowCenter, new Vector3(.075f, .085f, .065f), gold, false);
        }

        /// <summary>
        /// Sets the rotation outright each frame instead of adding to it, so the sway never drifts:
        /// about ±1.4 degrees around x and ±0.8 around z, at different rates.
        /// </summary>
        private void LateUpdate()
        {
            if (clothRoot)
                clothRoot.localRotation = Quaternion.Euler(Mathf.Sin(Time.time * 2.1f) * 1.4f, 0f, Mathf.Sin(Time.time * 1.7f) * .8f);
        }
    }
}
