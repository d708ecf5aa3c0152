/*
 * Base view model with Title and IsBusy, which raise PropertyChanged when set. LoadItemsCommand is
 * created on first read and calls whatever RefreshAction holds when it executes, so a page may
 * assign RefreshAction after binding. A null RefreshAction makes the command do nothing.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace RenteRo.ViewModels
{
    public class BaseViewModel : INotifyPropertyChanged
    {
        string title;
        bool isBusy;
        Command loadItemsCommand;

        public string Title { get => title; set { title = value; OnPropertyChanged(); } }

        public bool IsBusy { get => isBusy; set { isBusy = value; OnPropertyChanged(); } }

        public Action RefreshAction { get; set; }

        public Command LoadItemsCommand { get => loadItemsCommand ?? (loadItemsCommand = new Command(() => RefreshAction?.Invoke())); set { loadItemsCommand = value; OnPropertyChanged(); } }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([CallerMemberName] string propertyName = "") => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
