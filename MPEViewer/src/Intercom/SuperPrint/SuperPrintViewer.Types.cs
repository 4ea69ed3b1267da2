/*
 * Declares two enums nested in the viewer window, a string comparer that sorts in descending
 * order, and a list of string IDs with a membership check.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Markup;

namespace Intercom.SuperPrint {
	public partial class SuperPrintViewer : Window, INotifyPropertyChanged, IComponentConnector, IStyleConnector {
		public enum UpdateResult {
			Nnoe,
			Exists,
			Invalid
		}
		private enum ePrEmfAreaChangeType {
			PrinterName,
			Alloc,
			Landscape,
			HeaderFooterFlag,
			PaperSize,
			Margins,
			BindingMarginMode,
			BindingMarginValue,
			Non
		}
	}

	internal class SortData : IComparer<string> {
		public int Compare(string x, string y) {
			// Negating string.Compare reverses the order, so "b" sorts before "a".
			return -1 * string.Compare(x, y);
		}
	}

	public class PrProcessedList {
		public List<string> ProcessedList;
		/// <summary>
		/// Scans the list with ordinal == comparison and returns true on the first match.
		/// </summary>
		public bool IsProcessedID(string _id) {
			foreach (string processedId in this.ProcessedList) {
				if (processedId == _id) {
					return true;
				}
			}
			return false;
		}
		public PrProcessedList() {
			this.ProcessedList = new List<string>();
		}
	}
}
