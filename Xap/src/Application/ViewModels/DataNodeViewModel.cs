using System.Linq;
using System;
using System.Collections.Generic;
using System.Windows.Documents;
using Valmebex.MVVM;
namespace Xap.Application.ViewModels {
	/// <summary>
	/// Represents a node within the download data tree view
	/// </summary>
	public class DataNodeViewModel : ViewModel {
		private bool m_CascadeSelection = true;
		private bool m_RefreshingCheckedStatus;
		private DataNodeViewModel m_Parent;
		private DataNodeType m_NodeType;
		private bool? m_IsChecked = false;
		private Guid m_ID = default(Guid);
		private IList<DataNodeViewModel> m_Children = new List<DataNodeViewModel>();
		private bool m_IsExpanded;
		private Action<DataNodeViewModel> m_OnExpansionCallback;

		/// <summary>
		/// Gets or sets whether or not the check status is able to affect the children of this node.
		/// </summary>
		/// <value><c>true</c> if check status may cascade to it`s children; otherwise, <c>false</c>.</value>
		public bool CascadeSelection {
			get { return m_CascadeSelection; }
			set {
				m_CascadeSelection = value;
				OnPropertyChanged(() => this.CascadeSelection);
			}
		}

		/// <summary>
		/// Gets or sets the parent viewmodel of this viewmodel. 
		/// </summary>
		/// <value>The parent.</value>
		public DataNodeViewModel Parent {
			get {
				return m_Parent;
			}
			set {
				m_Parent = value;
				OnPropertyChanged(() => this.Parent);
			}
		}

		/// <summary>
		/// Gets or sets whether or not the current node is checked, if this is the root, tells all of it`s children to set their check status the same. 
		/// </summary>
		/// <value><c>true</c> if this instance is checked; otherwise, <c>false</c>. Can also be null to refer to an unknown check value.</value>
		public bool? IsChecked {
			get {
				return m_IsChecked;
			}
			set {
				m_IsChecked = value;
				// The new value cascades to the children only for an explicit true or false set by
				// the user. A null (mixed) state or a refresh from a child never cascades;
				// otherwise a child's change would overwrite its siblings.
				if (CascadeSelection && !m_RefreshingCheckedStatus && value.HasValue) {
					foreach (DataNodeViewModel child in this.Children) {
						child.IsChecked = value;
					}
				}

				// Each set is reported to the parent. During a cascade every child does this, and
				// the parent recomputes its state from all of its children.
				if (this.Parent != null) {
					this.Parent.RefreshCheckedStatus();
				}
				OnPropertyChanged(() => this.IsChecked);
			}
		}

		/// <summary>
		/// Gets or sets the type of the node, either a logger or a sitename.
		/// </summary>
		/// <value>The type of the node.</value>
		public DataNodeType NodeType {
			get {
				return m_NodeType;
			}
			set {
				m_NodeType = value;
				OnPropertyChanged(() => this.NodeType);
			}
		}

		/// <summary>
		/// Gets or sets the ID of the node.
		/// </summary>
		/// <value>The ID.</value>
		public Guid ID {
			get {
				return m_ID;
			}
			set {
				m_ID = value;
				OnPropertyChanged(() => this.ID);
			}
		}

		/// <summary>
		/// Gets or sets all the logger viewmodels if this node is a sitenode, otherwise an empty enumerable.
		/// </summary>
		/// <value>The children.</value>
		public IList<DataNodeViewModel> Children {
			get {
				return m_Children;
			}
			set {
				m_Children = value;
				OnPropertyChanged(() => this.Children);
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="T:DataNodeViewModel"/> class.
		/// </summary>
		/// <param name="parent">The parent viewmodel of this viewmodel.</param>
		public DataNodeViewModel(DataNodeViewModel parent) {
			Parent = parent;
		}

		/// <summary>
		/// Sets the checked without affecting the children of this viewmodel, but does notify the parent of changes.
		/// </summary>
		/// <param name="value">The value to check or uncheck this node.</param>
		/// <param name="updateParent">Whether or not to update the parent, used to stop looping in the event the user is checking a child node.</param>
		public void SetChecked(bool? value, bool updateParent) {
			// With updateParent false the refresh flag suppresses the cascade to children. The
			// parent is still notified by the setter either way.
			m_RefreshingCheckedStatus = !updateParent;
			this.IsChecked = value;
			m_RefreshingCheckedStatus = false;
		}

		/// <summary>
		/// Refreshes the checked status.
		/// </summary>
		public void RefreshCheckedStatus() {
			// Setting the flag stops the recomputed value from cascading back down and overwriting
			// the children that produced it.
			m_RefreshingCheckedStatus = true;
			IsChecked = EvaluateCheckedStatus();
			m_RefreshingCheckedStatus = false;
		}

		/// <summary>
		/// Determines whether or not this node is checked based on it`s children.
		/// </summary>
		/// <returns></returns>
		private bool? EvaluateCheckedStatus() {

			// A leaf node or a node with no children keeps its own value.
			if (Children == null || Children.Count == 0) {
				return IsChecked;
			}

			//Whether any child is checked
			bool allChildrenChecked = Children.Any(p => p.IsChecked == true);

			//Whether any child is not checked
			bool allChildrenUnChecked = Children.Any(p => p.IsChecked == false);

			//Whether any child is itself in the mixed state
			bool anyChildMixed = Children.Any(p => p.IsChecked == null);

			// The result is true when some child is checked and none is unchecked, and null when
			// there is a mixture. Otherwise it is false. A child that is itself null makes the
			// result null, so children {true, null} and {null, null} both give null.
			return anyChildMixed ? (bool?)null :
					(allChildrenChecked && !allChildrenUnChecked) ? true :
					(allChildrenChecked && allChildrenUnChecked) ? (bool?)null :
					allChildrenChecked;
		}

		/// <summary>
		/// Gets or sets whether or not this view model is expanded.
		/// </summary>
		public bool IsExpanded {
			get {
				return m_IsExpanded;
			}
			set {
				m_IsExpanded = value;

				// The callback fires only when the node is expanded, not when it is collapsed. It
				// runs on every set to true, including repeat sets.
				if (value && OnExpansionCallback != null) {
					OnExpansionCallback(this);
				}

				OnPropertyChanged(() => this.IsExpanded);
			}
		}

		/// <summary>
		/// Provide a callback that will fire when the expansion value changes.
		/// </summary>
		public Action<DataNodeViewModel> OnExpansionCallback {
			get {
				return m_OnExpansionCallback;
			}
			set {
				m_OnExpansionCallback = value;
				OnPropertyChanged(() => this.OnExpansionCallback);
			}
		}
	}
}
