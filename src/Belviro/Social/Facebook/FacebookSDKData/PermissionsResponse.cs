/*
 * Serializable permission list with a granted-permission lookup.
 */
using System;
using System.Collections.Generic;

namespace Belviro.Social.Facebook.FacebookSDKData
{
	[Serializable]
	public class Permission
	{
		public string permission;
		public string status;
	}
	
	[Serializable]
	public class PermissionsResponse
	{
	    public List<Permission> data;
		
		/// <summary>
		/// A null list gives false and null entries are skipped. Names match case-sensitively and
		/// the first match decides, so a list holding email declined then email granted returns
		/// false for email.
		/// </summary>
		public bool HasPermission(string permissionToCheckFor)
		{
			if ( data == null)
			{ return false; }
			foreach( Permission p in data )
			{
				if ( p == null)
                { continue;}
				if ( string.CompareOrdinal(p.permission, permissionToCheckFor) == 0)
				{
					// found it
					return string.CompareOrdinal(p.status, "granted") == 0;
				}
			}
			return false;
		}
	}
}
