/*
 * Serves static per-character data for eight characters by index and lazily builds shared
 * rendering assets: a sprite material, a generated soft shadow sprite, and portrait sprites cut
 * from one atlas texture. Indices are clamped rather than wrapped, so out-of-range values land on
 * the first or last character. Portrait slicing runs on the first request. It finds a horizontal
 * gap between the two atlas rows, then three column gaps within each row, then crops each cell to
 * its visible pixels. When the atlas is not CPU-readable, it falls back to an even 4 by 2 grid
 * with no cropping.
 */
using UnityEngine;

namespace ChiikawaAdventure
{
    /// <summary>
    /// 8キャラクターの内部状態。
    /// </summary>
    public static class ChiikawaRoster
    {
        public const int Count = 8;
        /// <summary>
        /// Names, Subtitles and Accents are parallel arrays of length Count, all indexed by the
        /// same character index.
        /// </summary>
        private static readonly string[] Names = { "치이카와", "하치와레", "우사기", "모몽가", "쿠리만쥬", "랏코", "시사", "카니" };
        private static readonly string[] Subtitles =
        {
            "작고 소중한 친구", "가르마 고양이", "자유로운 토끼", "하늘다람쥐",
            "밤만쥬", "해달 선생님", "오키나와의 작은 친구", "헌책방 친구"
        };
        private static readonly Color[] Accents = {
            new Color(1f, .71f, .77f), new Color(.42f, .72f, .84f),
            new Color(1f, .88f, .48f), new Color(.64f, .84f, .93f),
            new Color(.68f, .46f, .33f), new Color(.95f, .82f, .53f),
            new Color(1f, .67f, .39f), new Color(.98f, .66f, .74f)
        };

        /// <summary>
        /// Lazily filled caches that all callers share once they are built.
        /// </summary>
        private static Sprite[] portraits;
        private static Material spriteMaterial;
        private static Sprite shadowSprite;

        /// <summary>
        /// Clamps instead of wrapping: -3 yields 0 and 9 yields 7.
        /// </summary>
        private static int SafeIndex(int index) { return Mathf.Clamp(index, 0, Count - 1); }
        public static string Name(int index) { return Names[SafeIndex(index)]; }
        public static string Subtitle(int index) { return Subtitles[SafeIndex(index)]; }
        public static Color Accent(int index) { return Accents[SafeIndex(index)]; }
        public static Sprite Portrait(int index) { EnsurePortraits(); return portraits[SafeIndex(index)]; }
        public static GameObject CreateVisual(Transform parent, int index) { return Chiikawa3DCharacter.Create(parent, SafeIndex(index)); }

        /// <summary>
        /// Per-character display height; any index not listed gets 2.05.
        /// </summary>
        internal static float WorldHeight(int index)
        {
            // 下段の長い体型は、上段だけ少し大きく見え過ぎないよう個別に整える。
            switch (SafeIndex(index))
            {
                case 2: return 2.55f;  // ウサギは足を含む全身幅による行計測に合わせる
                case 3: case 4: return 1.92f;
                case 5: return 2.08f;
                case 7: return 2.22f;
                default: return 2.05f;
            }
        }

        /// <summary>
        /// Tries the project resource first, then two built-in sprite shaders. If none is found it
        /// returns null without caching, so the lookup repeats on the next access.
        /// </summary>
        internal static Material SpriteMaterial
        {
            get
            {
                if (spriteMaterial != null) return spriteMaterial;
                spriteMaterial = Resources.Load<Material>("Characters/ChiikawaPaper");
                if (spriteMaterial != null) return spriteMaterial;
                Shader shader = Shader.Find("Sprites/Default");
                if (shader == null) shader = Shader.Find("Universal Render Pipeline/2D/Sprite-Unlit-Default");
                if (shader == null) return null;
                spriteMaterial = new Material(shader)
                {
                    name = "Chiikawa illustrated friends (runtime)",
                    hideFlags = HideFlags.DontSave
                };
                return spriteMaterial;
            }
        }

        internal static Sprite ShadowSprite
        {
            get
            {
                if (shadowSprite != null) return shadowSprite;
                const int size = 64;
                Color32[] pixels = new Color32[size * size];
                for (int y = 0; y < size; y++)
                {
                    for (int x = 0; x < size; x++)
                    {
                        // Maps pixel centres into -1..1, so the distance from the middle comes
                        // close to 1 at each edge midpoint.
                        float dx = (x + .5f) / size * 2f - 1f;
                        float dy = (y + .5f) / size * 2f - 1f;
                        // 影は中央から外へ柔らかく薄める。外周に境界が出ないよう円を閉じる。
                        float strength = Mathf.Clamp01(1f - Mathf.Sqrt(dx * dx + dy * dy));
                        // The squared falloff gives about 76 of 255 alpha at the central pixels
                        // and 0 at the circle's edge; the corners, beyond distance 1, are fully
                        // clear.
                        byte alpha = (byte)(strength * strength * 80f);
                        pixels[y * size + x] = new Color32(58, 53, 65, alpha);
                    }
                }

                Texture2D texture = new Texture2D(size, size, TextureFormat.RGBA32, false)
                {
                    name = "Chiikawa soft ground shadow",
                    filterMode = FilterMode.Bilinear,
                    wrapMode = TextureWrapMode.Clamp,
                    hideFlags = HideFlags.DontSave
                };
                texture.SetPixels32(pixels);
                // Builds no mipmaps and releases the CPU copy after upload, since the pixels are
                // never read again.
                texture.Apply(false, true);
                // Pixels per unit equals the size, so the shadow is one world unit across and
                // pivoted at its centre.
                shadowSprite = Sprite.Create(texture, new Rect(0, 0, size, size), new Vector2(.5f, .5f), size);
                shadowSprite.name = "Soft ground shadow";
                shadowSprite.hideFlags = HideFlags.DontSave;
                return shadowSprite;
            }
        }

        private static void EnsurePortraits()
        {
            // Also checks the first slot, because an earlier failed load leaves an array of nulls
            // that should be rebuilt.
            if (portraits != null && portraits[0] != null) return;
            portraits = new Sprite[Count];

            // 4列×2行の単体画像。
            Texture2D atlas = Resources.Load<Texture2D>("Characters/ChiikawaFriends");
            if (atlas == null)
            {
                Debug.LogError("The illustrated character atlas is missing: Resources/Characters/ChiikawaFriends.png");
                // Portrait then returns null for every index until a later call finds the atlas.
                return;
            }
            atlas.wrapMode = TextureWrapMode.Clamp;
            // Without readable pixels, the boundary finders return evenly spaced guesses and the
            // crop step is skipped.
            Color32[] pixels = atlas.isReadable ? atlas.GetPixels32() : null;

            // 上段と下段を分けてから列境界を探す。上列側の長い耳をなるべく含めて、
            // 下列の尾を左隣の立ち絵へ寄せてしまう切断を避ける。
            int rowBoundary = FindRowBoundary(pixels, atlas.width, atlas.height);
            int[,] columnBounds = new int[2, 5];
            for (int row = 0; row < 2; row++)
            {
                // Texture y grows upward, so row 0 (characters 0 to 3) is the band above the
                // boundary.
                int rowBottom = row == 0 ? rowBoundary : 0;
                int rowTop = row == 0 ? atlas.height : rowBoundary;
                columnBounds[row, 0] = 0;
                columnBounds[row, 4] = atlas.width;
                for (int boundary = 1; boundary < 4; boundary++)
                    columnBounds[row, boundary] = FindColumnBoundary(pixels, atlas.width, rowBottom, rowTop, boundary);
            }

            for (int i = 0; i < Count; i++)
            {
                int column = i % 4;
                int row = i / 4;
                // Each row has its own column bounds, because the boundaries are searched within
                // that row's band only.
                int x = columnBounds[row, column];
                int width = columnBounds[row, column + 1] - x;
                int rowY = i < 4 ? rowBoundary : 0;
                int rowHeight = i < 4 ? atlas.height - rowBoundary : rowBoundary;
                Rect rect = new Rect(x, rowY, width, rowHeight);

                // 余白と他列への食い込みを、この1体分の実際のアルファから見つけて帯状に残す。
                if (pixels != null)
                {
                    // Starts with an inverted box, so a cell with no visible pixel keeps the
                    // uncropped rect.
                    int left = width, bottom = rowHeight, right = -1, top = -1;
                    for (int py = 0; py < rowHeight; py++)
                    {
                        int rowStart = (rowY + py) * atlas.width + x;
                        for (int px = 0; px < width; px++)
                        {
                            // Faint pixels under alpha 24 are ignored, so soft haze does not widen
                            // the box.
                            if (pixels[rowStart + px].a < 24) continue;
                            left = Mathf.Min(left, px);
                            right = Mathf.Max(right, px);
                            bottom = Mathf.Min(bottom, py);
                            top = Mathf.Max(top, py);
                        }
                    }

                    if (right >= left && top >= bottom)
                    {
                        // 輝く髪や本のふちを切らない最小の安全帯だけを足す。中央の大部分は動かさない。
                        int pad = Mathf.Max(2, Mathf.RoundToInt(Mathf.Min(width, rowHeight) * .012f));
                        left = Mathf.Max(0, left - pad);
                        bottom = Mathf.Max(0, bottom - pad);
                        right = Mathf.Min(width - 1, right + pad);
                        top = Mathf.Min(rowHeight - 1, top + pad);
                        rect = new Rect(x + left, rowY + bottom, right - left + 1, top - bottom + 1);
                    }
                }

                // 被り物の上端まで残しつつ、足元が地面影にある立ち絵として pivot を下端に置く。
                Sprite sprite = Sprite.Create(atlas, rect, new Vector2(.5f, 0f), 100f, 0u, SpriteMeshType.FullRect);
                sprite.name = Names[i] + " illustrated portrait";
                sprite.hideFlags = HideFlags.DontSave;
                portraits[i] = sprite;
            }
        }

        /// <summary>
        /// Scans the middle 30 to 70 percent of the height for the longest run of nearly empty rows
        /// and returns its midpoint; for example, empty rows 500 to 519 give 510. It falls back to
        /// half the height when there are no pixels or when no run reaches 3 rows.
        /// </summary>
        private static int FindRowBoundary(Color32[] pixels, int width, int height)
        {
            if (pixels == null) return height / 2;

            // 上下列とも頭部から始まるため、中央平均ではなく耳・手足などから始まる行がなくなる
            // 最も広い隙間を採る。頭部の内部にある狭い透明穴では境界にしない。
            int startY = Mathf.FloorToInt(height * .3f);
            int endY = Mathf.CeilToInt(height * .7f);
            // 列側の1列分の探索に合わせたピクセル間引きで、可読テクスチャ内の候補行の連続性を評価する。
            int stride = 2, longestGap = 0;
            int candidateStart = -1, bestStart = -1;
            for (int y = startY; y <= endY; y++)
            {
                int occupied = 0;
                if (y < endY)
                {
                    int rowStart = y * width;
                    // Samples every second pixel. A row counts as empty while at most 4 samples
                    // have alpha above 96, and counting stops at 5.
                    for (int x = 0; x < width; x += stride)
                        if (pixels[rowStart + x].a > 96 && ++occupied > 4) break;
                }
                else
                {
                    // 探索範囲の終端では開いている隙間を閉じる。
                    occupied = 5;
                }

                if (occupied <= 4)
                {
                    if (candidateStart < 0) candidateStart = y;
                    continue;
                }

                if (candidateStart >= 0)
                {
                    // A run is measured when a blocking row ends it; the forced value at endY ends
                    // any run that is still open.
                    int gap = y - candidateStart;
                    if (gap > longestGap) { longestGap = gap; bestStart = candidateStart; }
                    candidateStart = -1;
                }
            }

            if (longestGap < 3) return height / 2;
            return bestStart + longestGap / 2;
        }

        /// <summary>
        /// Runs the same search turned sideways: within a window around the ideal quarter line, it
        /// returns the middle of the longest run of columns with at most 2 opaque samples inside
        /// the row band.
        /// </summary>
        private static int FindColumnBoundary(Color32[] pixels, int width, int rowBottom, int rowTop, int boundary)
        {
            int target = width * boundary / 4;
            if (pixels == null) return target;

            // 境界線上の細い飾りを避けるため、理想線から最大20%幅の中で最も長い非可視帯を採る。
            int halfWindow = Mathf.RoundToInt((width / 4f) * .2f);
            // The window is kept at least one pixel inside the texture on both sides.
            int start = Mathf.Max(1, target - halfWindow);
            int end = Mathf.Min(width - 1, target + halfWindow);
            int candidateStart = -1, bestStart = -1, longestGap = 0;

            // 40画素程度のテクスチャでも、選択範囲は細い飾りや短い接続線を無視できる長さにする。
            int stride = 2;
            for (int x = start; x <= end; x++)
            {
                int occupied = 0;
                if (x < end)
                {
                    for (int y = rowBottom; y < rowTop; y += stride)
                        if (pixels[y * width + x].a > 96 && ++occupied > 2) break;
                }
                else
                {
                    // 探索範囲の終端では開いている隙間を閉じる。
                    occupied = 3;
                }

                if (occupied <= 2)
                {
                    if (candidateStart < 0) candidateStart = x;
                    continue;
                }

                if (candidateStart >= 0)
                {
                    int gap = x - candidateStart;
                    if (gap > longestGap) { longestGap = gap; bestStart = candidateStart; }
                    candidateStart = -1;
                }
            }

            // Runs shorter than 3 columns are treated as noise, and the ideal line is used
            // instead.
            if (longestGap < 3) return target;
            return bestStart + longestGap / 2;
        }
    }
}
