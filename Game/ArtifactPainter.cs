/*
 * Tints a PackedSprite from a per-rarity color table and sets its frame each Update. The ColorID,
 * Frame and Rarity setters push the value to every direct child, which must carry an
 * ArtifactPainter, and copy this object's layer to it. prevColor and prevRarity record the last
 * applied pair, so the color is recomputed only when either one changes.
 */
using UnityEngine;
using System.Collections.Generic;

public class ArtifactPainter : MonoBehaviour {
	
    [Range(0, 20)]
    [SerializeField]
    public int colorID;

    [SerializeField]
    [Range(0, 20)]
    public int frame;

    [SerializeField]
    [Range(0, 2)]
    public int rarity;
 
    PackedSprite ps;
	
    public List<ColorsList> Colors = new List<ColorsList>();

    int prevColor = -1;
    int prevRarity = -1;

    public int ColorID {
	    get {
		    return colorID;
	    }
	    set {
		    colorID = value;
		    for (int i = 0; i < transform.childCount; i++) {
			    Transform t = transform.GetChild(i);
			    t.gameObject.layer = this.gameObject.layer;
			    t.GetComponent<ArtifactPainter>().ColorID = value;
		    }
	    }
    }

    public int Frame {
	    get {
		    return frame;
	    }
	    set {
		    frame = value;
		    for (int i = 0; i < transform.childCount; i++) {
			    Transform t = transform.GetChild(i);
			    t.gameObject.layer = this.gameObject.layer;
				t.GetComponent<ArtifactPainter>().Frame = value;
		    }
	    }
    }

    public int Rarity {
	    get {
		    return rarity;
	    }
	    set {
		    // Saving the old rarity makes a real change differ from prevRarity, so the next Update
		    // recolors.
		    prevRarity = rarity;
		    rarity = value;
		    for (int i = 0; i < transform.childCount; i++) {
                Transform t = transform.GetChild(i);
                t.gameObject.layer = this.gameObject.layer;
			    t.GetComponent<ArtifactPainter>().Rarity = value;
		    }
	    }
    }

    void Update() {
	    if (ps == null) {
		    ps = GetComponent<PackedSprite>();
	    }
        if (ps != null) {
            if(Rarity < Colors.Count && Colors[Rarity].list.Count > 0) {
                if (prevColor != ColorID || prevRarity != Rarity) {
                    // An out-of-range id, such as 3 with a three-entry list, leaves the color and
                    // markers untouched, so the check repeats every frame.
                    if (ColorID > -1 && ColorID < Colors[Rarity].list.Count) {
                        prevColor = ColorID;
                        prevRarity = Rarity;
                        ps.Color = new Color(Colors[Rarity].list[ColorID].r, Colors[Rarity].list[ColorID].g, Colors[Rarity].list[ColorID].b, 1);
                    }
                }
            }            
			// The frame is applied every frame, even when the color lookup was skipped.
			ps.SetFrame(Rarity, Frame);
        }
    }

    public void SetColor(Color c) {
        if (ps == null) {
            ps = GetComponent<PackedSprite>();
        }
        ps.Color = new Color(c.r, c.g, c.b, 1);
        // Marking the current ids as applied keeps Update from overwriting this color until
        // ColorID or Rarity changes.
        prevColor = ColorID;	
        prevRarity = Rarity;
    }
	
    [System.Serializable]
    public class ColorsList {
        public List<Color> list = new List<Color>();
    }
}
