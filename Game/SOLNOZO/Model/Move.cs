/*
 * Records one player or battle event with the frame it happened on, so a battle can be stored and
 * replayed in frame order. Each constructor fills only the fields its kind of event needs and
 * leaves the others at their defaults, such as killID -1. SerializeToStringV02 writes six
 * percent-separated fields, FromString reads them back in the same order, and Comparator sorts
 * moves by frame.
 */
using System.Text;
using UnityEngine;

namespace SOLNOZO.Model {
    public class Move {
        public enum MoveType {
            SpawnTroop,
            SpawnHero,
            MoveHero,
            SpecialAttack,
            KillTroop,
            DestroyBuilding
        }

        public MoveType moveType;
        public int troopType;
        public float screenPositionX, screenPositionY;
        public int framePlayed;

        /// <summary>
        /// Holds the ID of the troop or building removed, and -1 when the move targets nothing.
        /// </summary>
        public int killID = -1;

        /// <summary>
        /// Lets FromString create an empty move and then fill its fields from text.
        /// </summary>
        private Move () {
        }

        public Move (Troop t, int frame) {
            if (t is Hero) {
                moveType = MoveType.SpawnHero;
            } else {
                moveType = MoveType.SpawnTroop;
            }

            // A dead troop is recorded as a kill rather than a spawn, one frame after the frame
            // passed in.
            if (!t.IsAlive ()) {
                moveType = MoveType.KillTroop;
                killID = t.ID;
                frame++;
            }

            // Troop's GetType returns an int here, not a System.Type.
            troopType = t.GetType ();
            screenPositionX = t.GetScreenPosition ().x;
            screenPositionY = t.GetScreenPosition ().y;
            framePlayed = frame;
        }

        /// <summary>
        /// Stores the destination, not the troop's current screen position.
        /// </summary>
        public Move (Troop t, int frame, Vector3 destination) {
            troopType = t.GetType ();
            screenPositionX = destination.x;
            screenPositionY = destination.y;
            framePlayed = frame;
        }

        public Move (float posX, float posY, int frame) {
            moveType = MoveType.MoveHero;
            screenPositionX = posX;
            screenPositionY = posY;
            framePlayed = frame;
        }

        public Move (int frame) {
            moveType = MoveType.SpecialAttack;
            framePlayed = frame;
        }

        public Move (Building b, int frame) {
            moveType = MoveType.DestroyBuilding;
            killID = b.ID;
            framePlayed = frame + 1; // Workaround so the event is played in a "frame" so the animation is played
        }

        /// <summary>
        /// The output has no trailing separator. The floats use the current culture's format, as
        /// float.Parse does when reading them back.
        /// </summary>
        public void SerializeToStringV02 (StringBuilder output) {
            string sep = "%";
            output.Append (((int)moveType).ToString ());
            output.Append (sep);
            output.Append (troopType.ToString ());
            output.Append (sep);
            output.Append (screenPositionX.ToString ());
            output.Append (sep);
            output.Append (screenPositionY.ToString ());
            output.Append (sep);
            output.Append (framePlayed.ToString ());
            output.Append (sep);
            output.Append (killID.ToString ());
        }

        public static Move FromString (string data, string version) {
            char[] sep = {'%'};
            string[] splitData = data.Split (sep);

            int i = 0;
            Move move = new Move ();
            move.moveType = (MoveType)int.Parse (splitData [i++]);
            move.troopType = int.Parse(splitData[i++]);
            move.screenPositionX = float.Parse (splitData [i++]);
            move.screenPositionY = float.Parse (splitData [i++]);

            // V0.1 data stored the frame as a long, which is narrowed to int here.
            if (version == "V0.1") {
                move.framePlayed = (int)long.Parse (splitData [i++]);
            } else {
                move.framePlayed = int.Parse (splitData [i++]);
            }

            move.killID = int.Parse (splitData [i++]);

            return move;
        }

        /// <summary>
        /// Orders moves by ascending framePlayed with nulls first, in the shape List.Sort accepts
        /// as a Comparison.
        /// </summary>
        public static int Comparator (Move moveA, Move moveB) {
            if ((moveA == null) && (moveB == null)) {
                return 0;
            }

            if (moveA == null) {
                return -1;
            }

            if ((moveB == null) || (moveB.framePlayed < moveA.framePlayed)) {
                return 1;
            }

            if (moveA.framePlayed < moveB.framePlayed) {
                return -1;
            }

            return 0;
        }
    }
}
