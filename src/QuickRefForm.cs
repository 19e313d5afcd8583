using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using WealthLab;

namespace WealthLabPro
{
    /// <summary>The public members of WealthScript, the calls strategy code can make.</summary>
    public class QuickRefForm : ListForm
    {
        public QuickRefForm()
            : base("QuickRefForm", "WealthScript Quick Reference", "Member", "Declaration")
        {
            Name = "QuickRefForm";
            Instance = this;
            List.Columns[1].Width = 400;
            SetRows(typeof(WealthScript).GetMembers(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly)
                .Where(m => !(m is MethodBase) || (m is MethodInfo && !((MethodInfo)m).IsSpecialName))
                .OrderBy(m => m.Name).Select(m => new[] { m.Name, m.ToString() }));
        }

        public static QuickRefForm Instance { get; private set; }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            Instance = null;
            base.OnFormClosed(e);
        }
    }
}
