using System;
using System.Collections.Generic;
using System.Linq;

namespace Xap.Application.Pages.Wizard
{
  /// <summary>
  /// Represents an individual step in a 'wizard window' operation.  Each wizard page may have
  /// multiple children, each of which is a further candidate for navigation.
  /// </summary>
  public class WizardPage : Page
  {
    private List<WizardPage> m_Children = new List<WizardPage>();
    private WizardPage m_CurrentChild;

    private WizardPage m_Parent;
    public WizardPage Parent
    {
      get { return m_Parent; }
      set { m_Parent = value; OnPropertyChanged(() => Parent); }
    }

    public IEnumerable<WizardPage> Children
    {
      get { return m_Children; }
    }

    /// <summary>
    /// Adds a child page.
    /// </summary>
    /// <param name="page">The WizardPage to be added</param>
    /// <returns>The WizardPage</returns>
    public WizardPage AddChild(WizardPage page)
    {
      // Returns the child so it can be set up further. Parent is not assigned here.
      this.m_Children.Add(page);
      return page;
    }

    /// <summary>
    /// Adds a collection of child pages
    /// </summary>
    /// <param name="pages">The pages to be added</param>
    /// <returns>The current WizardPage</returns>
    public WizardPage AddChildren(IEnumerable<WizardPage> pages)
    {
      // Returns this page for chaining; Parent of the added pages is not assigned.
      m_Children.AddRange(pages);
      return this;
    }

    /// <summary>
    /// A request by child pages (or itself) to move to the next popup
    /// </summary>
    private void GoToNextPage()
    {
      if (Children != null && Children.Any())
      {
        int index = 0;
        var children = Children.ToList();

        if (m_CurrentChild != null)
          index = Math.Max(0, children.IndexOf(m_CurrentChild) + 1);

        if (index < children.Count)
        {
          m_CurrentChild = children[index];
          Nav.Service.NavigateTo(m_CurrentChild, true);
          return;
        }
      }

      // With no children, or at the last child, the request moves up to the parent. A page with no
      // parent does nothing.
      if (Parent != null)
        Parent.GoToNextPage();
    }

    protected virtual void OnReset()
    {
      m_CurrentChild = null;
    }

    public override void OnNavigateTo()
    {
      // Clears the current child before base handling, so each entry starts from the first child.
      OnReset();
      base.OnNavigateTo();
    }
  }
}
