/*
 * A yes/no toggle for one questionnaire question that writes the user's answer into a results list
 * shared with the page. Turning one button on switches off its sibling in the same row, so the
 * list holds at most one answer per question text. Every change raises StateChange so the page can
 * react.
 */
using RenteRo.Views.Home.Questionnaire.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenteRo.Views.Home.Questionnaire.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ViewQuestionButton : ContentView
    {
        /// <summary>
        /// results is the page's own list, shared by reference; val picks both the label and the
        /// answer this button records.
        /// </summary>
        public ViewQuestionButton(List<ResultModel> results, long id, string question, bool val)
        {
            Results = results;
            ID = id;
            Question = question;
            Val = val;
            InitializeComponent();
            label_title.Text = val ? "ДА" : "НЕТ";
        }

        private List<ResultModel> Results { get; set; }
        private long ID { get; set; }
        private string Question { get; set; }
        private bool Val { get; set; }
        public event Action<ViewQuestionButton> StateChange;
        private bool _IsActive = false;
        public bool IsActive
        {
            get => _IsActive;
            set
            {
                _IsActive = value;
                if (!value)
                {
                    Results.RemoveAll(x => x.Question == Question);
                }
                else
                {
                    (base.Parent as StackLayout).Children.Cast<ViewQuestionButton>().Where(x => !x.Equals(this)).FirstOrDefault().IsActive = false;
                    // The sibling's switch-off has already removed this question's entry, and
                    // removing again before adding keeps exactly one entry per question.
                    Results.RemoveAll(x => x.Question == Question);
                    Results.Add(new ResultModel { Id = ID, Question = Question, Result = Val });
                }
                // Picks check_green.png when on and check_gray.png when off.
                image_icon.Source = "check_" + (IsActive ? "green" : "gray") + ".png";
                this.StateChange.Invoke(this);
            }
        }
        private void OnTap(object sender, EventArgs e)
        {
            IsActive = !IsActive;
        }
    }
}
