using SOLNOZO.Helpers;
using UnityEngine;

namespace SOLNOZO.Model
{
	public class ShopExtraStats
	{
	    public string Link { get; private set; }

	    private int m_changelogPage;
	    public int ChangelogPage { get { return this.m_changelogPage; } }

	    private StringMultilang m_buttonText;
	    public string ButtonText { get { return this.m_buttonText == null ? null : this.m_buttonText.ToString(); } }
		
	    public static ShopExtraStats Load (string data)
		{
	        char separator = '^';
	        ShopExtraStats ses = new ShopExtraStats();
	        string[] split = data.Split(separator);

	        int index = 0;
	        if (split != null && split.Length > 1)
	        {
	            ses.Link = split[index++];
	            if (split.Length > index) // We need to check, 'cause it could be an "old" format file
	            {
	                ses.m_changelogPage = int.Parse(split[index++]);
	            }
	            else // No defined changelog page
	            {
	                ses.m_changelogPage = -1;
	            }
	            if (split.Length > index) // We need to check, 'cause it could be an "old" format file
	            {
	                ses.m_buttonText = StringMultilang.Parse(split[index++], '*');
	            }
	        }

	        return ses;
		}
	}
}
