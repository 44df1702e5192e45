using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Data;
using Valmebex.MVVM;
using Xap.Application.ViewModels;
using Xap.Foundation.Commands;
using Xap.Foundation.Commands.Fields;

namespace Xap.Application.ViewModels
{
	/// <summary>
	/// Wraps an XapCommand object for use in binding.
	/// </summary>
	public class XapCommandViewModel : ViewModelBase, IDisposable
	{
		/// <summary>
		/// The wrapped command; its events are hooked in the constructor and must be unhooked
		/// through Dispose, or the command keeps this view model alive.
		/// </summary>
		XapCommand m_Command;
		ICollectionView m_FieldCollectionView;


		/// <summary>
		/// Whether the command has changes.
		/// </summary>
		public Boolean HasChanges
		{
			get { return m_HasChanges; }
			set
			{
				m_HasChanges = value;
				OnPropertyChanged("HasChanges");
			}
		}
		private Boolean m_HasChanges;


		/// <summary>
		/// The output from this command.
		/// </summary>
		public String Output
		{
			get { return m_Output; }
			set
			{
				m_Output = value;
				OnPropertyChanged("Output");
			}
		}


		public ObservableCollection<FieldViewModel> Fields
		{
			get { return m_Fields; }
		}
		ObservableCollection<FieldViewModel> m_Fields = new ObservableCollection<FieldViewModel>();
		String m_Output = String.Empty;

		/// <summary>
		/// Initializes a new instance of the XapCommandViewModel class.
		/// </summary>
		/// <param name="command">Source command.</param>
		public XapCommandViewModel(XapCommand command)
		{
			this.m_Command = command;
			this.DisplayName = command.CommandPrefix;

			// Analyse the fields in this command.
			AnalyseFields();

			// Sort the fields by index.
			this.m_FieldCollectionView = CollectionViewSource.GetDefaultView(this.m_Fields);
			// Sorts the view only; Fields itself stays in discovery order, with property-backed
			// fields first.
			this.m_FieldCollectionView.SortDescriptions.Add(
				new SortDescription("Index", ListSortDirection.Ascending)
			);

			// Start monitoring events to recalculate the output.
			this.HookEvents();
		}


		/// <summary>
		/// Analyses the fields of a command and determines their properties.
		/// </summary>
		private void AnalyseFields()
		{
			List<FieldBase> labels = new List<FieldBase>(m_Command.Fields);

			// Analyse the non-iteration fields first.
			FieldBase fieldBase;
			foreach (PropertyInfo p in m_Command.GetType().GetProperties())
			{
				if (p.PropertyType.IsSubclassOf(typeof(FieldBase)))
				{
					// Each property value is removed from the unnamed list below, so a field
					// exposed as a property is added once and named after that property.
					fieldBase = (FieldBase)p.GetValue(m_Command, null);
					this.m_Fields.Add(new FieldViewModel(fieldBase) { DisplayName = p.Name });
					labels.Remove(fieldBase);
				}
			}

			// Process the fields which were not detected as properties.
			foreach (FieldBase field in labels)
			{
				this.m_Fields.Add(new FieldViewModel(field));
			}

			// Index the fields.
			foreach (FieldViewModel fieldViewModel in this.m_Fields)
			{
				// Index is the position in the command's own field list and drives the sort. A
				// field missing from that list gets -1 and sorts first.
				fieldViewModel.Index = this.m_Command.Fields.IndexOf(fieldViewModel.SourceField);
			}

			// Update the fields.
			OnPropertyChanged("Fields");
			// Called from the constructor before events are hooked, so the first output and change
			// flag reflect the command as it is passed in.
			this.SetOutput();
		}


		/// <summary>
		/// Hooks up necessary events.
		/// </summary>
		private void HookEvents()
		{
			this.m_Command.HasChangesChanged += m_Command_HasChangesChanged;
			this.m_Command.Fields.FieldValueChanged += Fields_FieldValueChanged;
		}


		private void UnhookEvents()
		{
			this.m_Command.HasChangesChanged -= m_Command_HasChangesChanged;
			this.m_Command.Fields.FieldValueChanged -= Fields_FieldValueChanged;
		}

		/// <summary>
		/// Sets the output text and the changes flag.
		/// </summary>
		private void SetOutput()
		{
			// Set the output label.
			this.Output = m_Command.ToString(CommandFormat.ChangesOnly);
			// Shows only the pending changes, so the output is empty or partial while the command
			// is unchanged.
			HasChanges = m_Command.HasChanges;
		}

		#region Event Handlers
		/// <summary>
		/// Frees resources.
		/// </summary>
		protected override void OnDispose()
		{
			this.UnhookEvents();
		}


		void Fields_FieldValueChanged(object sender, FieldValueChangedEventArgs e)
		{
			this.SetOutput();
		}
		void m_Command_HasChangesChanged(object sender, System.EventArgs e)
		{
			this.SetOutput();
		}
		#endregion
	}
}
