/*
 * Picker whose string entries follow a bindable ItemsSource and whose selection follows a two-way
 * SelectedItem. Setting ItemsSource rebuilds Items from each element's ToString, with null
 * elements becoming empty strings. When the new source raises CollectionChanged, the picker
 * subscribes so that later resets, adds and removes are mirrored into Items. Setting SelectedItem
 * passes it to ItemsSource.IndexOf and moves SelectedIndex to the result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;
using Xamarin.Forms;
namespace ZalnoTec.Class
{    public class BindablePicker : Picker
    {
        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }
        public object SelectedItem
        {
            get { return (object)GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create<BindablePicker, IEnumerable>(p => p.ItemsSource,
                                         default(IEnumerable), BindingMode.OneWay, propertyChanged: OnItemsSourcePropertyChanged);
        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create<BindablePicker, object>(p => p.SelectedItem,
                                        default(object), BindingMode.TwoWay, propertyChanged: OnSelectedItemPropertyChanged);
        static void OnItemsSourcePropertyChanged(BindableObject bindable, IEnumerable value, IEnumerable newValue)
        {
            var picker = (BindablePicker)bindable;
            //Check if the list implements on CollectionChanged 
            var observable = newValue as System.Collections.Specialized.INotifyCollectionChanged;
            if (observable != null)
            {
                //If it does, we can subscribe to that event
                observable.CollectionChanged += (sender, args) =>
                {
                    // A reset (e.g. Clear) names no old items, so the picker is emptied with it.
                    if (args.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
                    {
                        picker.Items.Clear();
                    }
                    if (args.NewItems != null)
                    {
                        // New items take their place in the source, so Items keeps its order.
                        int posicao = args.NewStartingIndex;
                        foreach (var item in args.NewItems)
                        {
                            // A negative NewStartingIndex (-1 when the collection reports no
                            // position) appends each item at the end. Otherwise posicao advances
                            // after each insert, so a multi-item add lands in order, e.g. two
                            // items at index 3 go to 3 and 4.
                            if (posicao < 0)
                                picker.Items.Add((item ?? "").ToString());
                            else
                                picker.Items.Insert(posicao++, (item ?? "").ToString());
                        }
                    }
                    if (args.OldItems != null)
                    {
                        foreach (var item in args.OldItems)
                        {
                            // Removal matches by text, so when several entries share the same
                            // string, Items.Remove drops the first matching one.
                            picker.Items.Remove((item ?? "").ToString());
                        }
                    }
                };
            }
            // A null source returns before the clear, so Items keeps whatever entries it held
            // before.
            if (newValue == null)
                return;
            picker.Items.Clear();
            foreach (var item in newValue)
            {
                picker.Items.Add((item ?? "").ToString());
            }
        }

        private static void OnSelectedItemPropertyChanged(BindableObject bindable, object value, object newValue)
        {
            var picker = (BindablePicker)bindable;
            if (picker.ItemsSource != null)
            {
                // SelectedIndex changes only while a source is set. With no source the
                // SelectedItem value is stored but the picker's selection is left as it was.
                picker.SelectedIndex = picker.ItemsSource.IndexOf(picker.SelectedItem);
            }
        }
    }
}
