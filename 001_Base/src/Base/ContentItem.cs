/*
 * Table-of-contents tree node; CountRealItem adds one per node, so a node with two leaf children
 * adds 3.
 */
using System.Collections.Generic;


namespace Base {
	public class ContentItem {
		public string Title { get; set; }
		public List<ContentItem> Items { get; set; } = new List<ContentItem>();
		public void CountRealItem(ref int counter) {
			counter++;
			if(Items!=null)
				foreach(ContentItem c in Items) c.CountRealItem(ref counter);
		}
	}

}
