/*
 * Resolves a view for a view model by naming convention. Match accepts any ObservableRecipient,
 * and Build creates the matching view or a placeholder text.
 */
using System;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using CommunityToolkit.Mvvm.ComponentModel;

namespace BRADENO.App;

public class ViewLocator : IDataTemplate
{
    public Control Build(object data)
    {
        if (data is null)
        {
            return new TextBlock { Text = "data was null" };
        }

        // Replaces every "ViewModel" in the full name, for example App.ViewModels.MainViewModel
        // becomes App.Views.MainView.
        var name = data.GetType().FullName!.Replace("ViewModel", "View");
        var type = Type.GetType(name);

        if (type != null)
        {
            return (Control)Activator.CreateInstance(type)!;
        }

        return new TextBlock { Text = "Not Found: " + name };
    }

    public bool Match(object data)
    {
        return data is ObservableRecipient;
    }
}
