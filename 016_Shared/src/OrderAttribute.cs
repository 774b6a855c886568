/*
 * An attribute that places an integer Order on a field, at most once per field.
 */
using System;

namespace Shared
{
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
	public class OrderAttribute : Attribute
	{
		public int Order { get; set; }

		public OrderAttribute(int order) => Order = order;
	}
}
