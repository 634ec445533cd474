/*
 * Generic page of API results: the returned items plus the overall totalCount.
 */
using System.Collections.Generic;

namespace WelmeTor.Common.Hub.Fulcrum {
	public class FulcrumDefaultList<T> {
		public List<T> items;
		public int totalCount;
	}
}
