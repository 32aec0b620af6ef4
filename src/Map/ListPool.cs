/*
 * Reuses lists per element type. Get pops a pooled list or creates one, and Add clears a list
 * before storing it.
 */
using System.Collections.Generic;

namespace TerraScape.Map
{
	public static class ListPool<T>
	{

		static Stack<List<T>> stack = new Stack<List<T>>();

		public static List<T> Get()
		{
			if (stack.Count > 0)
			{
				return stack.Pop();
			}
			return new List<T>();
		}

		public static void Add(List<T> list)
		{
			list.Clear();
			stack.Push(list);
		}
	}
}
