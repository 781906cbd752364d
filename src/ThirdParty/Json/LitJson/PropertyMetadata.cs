/*
 * Reflection data for one member: its MemberInfo, a field-or-not flag, and its Type.
 */
using System;
using System.Reflection;

namespace ThirdParty.Json.LitJson
{
	internal struct PropertyMetadata {
		public MemberInfo Info;
		public bool       IsField;
		public Type       Type;
	}
}
