/*
 * Splits a node@domain/resource string into three parts and rebuilds it in ToString; equality and
 * hashing both rest on those parts.
 */
using System;

namespace ZenbeRio
{
	public class JId
	{
		public JId(string rawJId)
		{
			int at = rawJId.IndexOf('@');
			int slash = rawJId.IndexOf('/');
			
			this.Node = at == -1 ? string.Empty : rawJId.Substring(0, at);
			if (slash == -1) {
				this.Domain = rawJId.Substring(at + 1);
				this.Resource = string.Empty;
			}
			else {
				// For "user@host/res", at is 4 and slash is 9, so Domain is Substring(5, 4),
				// "host".
				this.Domain = rawJId.Substring(at + 1, slash - at - 1);
				// A trailing slash leaves Resource empty.
				this.Resource = slash + 1 < rawJId.Length ? rawJId.Substring(slash + 1) : string.Empty;
			}
		}
		
		public string Node {
			get; private set;
		}
		
		public string Domain {
			get; private set;
		}
		
		public string Resource {
			get; private set;
		}
		
		public override string ToString()
		{
			return Node + '@' + Domain + (!string.IsNullOrEmpty(Resource) ? '/' + Resource : string.Empty);
		}
		
		public override bool Equals(object obj)
		{
			if (obj is JId) {
				JId jid = obj as JId;
				return this.BareEquals(jid) && this.Resource == jid.Resource;
			}
			// Objects that are not JId fall back to reference equality.
			return base.Equals(obj);
		}
		
		public bool BareEquals(JId jid)
		{
			return this.Node == jid.Node && this.Domain == jid.Domain;
		}
		
		public override int GetHashCode()
		{
			// Instances equal in all three parts produce the same string, so they get equal hash
			// codes.
			return this.ToString().GetHashCode();
		}
		
		public static implicit operator JId(string rawJId)
		{
			return new JId(rawJId);
		}
	}
}
