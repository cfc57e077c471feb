/*
 * A named army layout built from troop bulks, used to total the layout's cost and size and to
 * store it as text. AddTroop and RemoveTroop keep one bulk per troop type and change its
 * FixedAmount instead of adding duplicates. ToString and FromString share one format: name, image
 * ID and the '$'-joined troop entries, with '%' between those three parts.
 */
using System.Text;
using System.Collections.Generic;

namespace SOLNOZO.Model
{
    public class ArmyTemplate
    {
        public const int TEMPLATES_PER_TAVERN = 5;
        public static readonly float FIRST_TEMPLATE_DISCOUNT = 0.5f;

        public ArmyTemplate()
        {
            Name = string.Empty;
            ImageId = 0;
            Troops = new List<TroopBulk>();
        }

        public ArmyTemplate(string name, int imgId)
        {
            Name = name;
            ImageId = imgId;
            Troops = new List<TroopBulk>();
        }

        public string Name { get; set; }
        public int ImageId { get; set; }
        public List<TroopBulk> Troops { get; set; }

        /// <summary>
        /// Both outputs are reset to 0 first, so an empty template costs 0 beer and 0 nectar; each
        /// bulk then adds the values it reports for this player.
        /// </summary>
        public void GetCost(Player player, ref int beerValue, ref int nectarValue)
        {
            beerValue = 0;
            nectarValue = 0;

            foreach (TroopBulk troopBulk in Troops)
            {
                int bV = 0;
                int nV = 0;
                troopBulk.GetGemValue(player, ref bV, ref nV);

                beerValue += bV;
                nectarValue += nV;
            }
        }

        /// <summary>
        /// Sums each troop's per-unit size from WorldStats times its Amount: 3 troops of size 2
        /// plus 1 troop of size 5 give 11.
        /// </summary>
        public int GetSize()
        {
            int size = 0;

            foreach (TroopBulk troopBulk in Troops)
            {
                TroopStats troop = WorldStats.GetInstance().GetTroopStats(troopBulk.Troop);
                size += troop.GetSize() * troopBulk.Amount;
            }

            return size;
        }

        public void AddTroop(int type)
        {
            // A bulk of the same type is incremented and the method returns; only when no bulk
            // matches is a new bulk of 1 appended.
            for (int i = 0; i < Troops.Count; ++i)
            {
                if (Troops[i].Troop == type)
                {
                    ++Troops[i].FixedAmount;
                    return;
                }
            }
            Troops.Add(new TroopBulk(type, 1));
        }

        public void RemoveTroop(int type)
        {
            // Removes one unit from the matching bulk and drops the bulk when it reaches 0; a type
            // that is not present is ignored.
            for (int i = 0; i < Troops.Count; ++i)
            {
                if (Troops[i].Troop == type)
                {
                    --Troops[i].FixedAmount;
                    if (Troops[i].FixedAmount == 0)
                    {
                        Troops.RemoveAt(i);
                    }
                    return;
                }
            }
        }

        public void ToString(StringBuilder sb)
        {
            const char sep = '%';
            const char sep2 = '$';

            sb.Append(Name);
            sb.Append(sep);
            sb.Append(ImageId);
            sb.Append(sep);

            for (int i = 0; i < Troops.Count; ++i)
            {
                sb.Append(Troops[i].ToString());
                // The '$' goes only between entries, so no separator trails the last troop.
                if (i < Troops.Count - 1)
                {
                    sb.Append(sep2);
                }
            }
        }

        public static ArmyTemplate FromString(string data)
        {
            const char sep = '%';
            const char sep2 = '$';

            string[] fields = data.Split(sep);
            ArmyTemplate temp = new ArmyTemplate();
            // A record with fewer than three '%' fields yields an empty template instead of
            // throwing.
            if (fields.Length >= 3)
            {
                temp.Name = fields[0];
                temp.ImageId = WorldStats.ParseInt(fields[1]);

                string[] troops = fields[2].Split(sep2);
                for (int i = 0; i < troops.Length; ++i)
                {
                    // Empty entries, such as the single empty string from an empty troop list, are
                    // skipped.
                    if (!string.IsNullOrEmpty(troops[i]))
                    {
                        temp.Troops.Add(new TroopBulk(troops[i]));
                    }
                }
            }
            return temp;
        }
    }
}
