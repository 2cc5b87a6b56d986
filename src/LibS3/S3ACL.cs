/*
 * Holds an ACL owner and its grants. ToString prints the owner's ID and display name on one line,
 * then one indented line per grant.
 */
using System.Linq;

namespace LibS3
{
	public class S3ACL
	{
		public readonly ACL.Owner Owner;
		public readonly ACL.Grant[] Grants;

		public S3ACL(ACL.Owner owner, ACL.Grant[] grants)
		{
			Owner = owner;
			Grants = grants;
		}

		/// <summary>
		/// An empty Grants array leaves just the owner line and its trailing newline.
		/// </summary>
		public override string ToString()
		{
			return
				string.Format("S3ACL owner(id:{0}, dn:{1})\n", Owner.ID, Owner.DisplayName) +
				string.Join("\n", Grants.Select((g) => { return string.Format(" grant({0}, p:{1})", g.Grantee, g.Permission); } ));
		}
	}
}
