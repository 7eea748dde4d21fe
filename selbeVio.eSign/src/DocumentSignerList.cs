/*
 * A bindable list of document signers that adds lookup by signer type and sorting by any property,
 * which lets bound grids sort their columns. The sort state lives in three fields that the
 * overridden Core properties report back to the binding framework.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace selbeVio.eSign
{
    public class DocumentSignerList : BindingList<DocumentSigner>
    {

        private bool mSorted;
        private ListSortDirection mSortDirection;
        private PropertyDescriptor mSortProperty;

        /// <summary>
        /// Rows added through binding start from a DocumentSigner built with an empty string.
        /// </summary>
        protected override object AddNewCore()
        {
            DocumentSigner newSigner = new DocumentSigner(string.Empty);
            this.Add(newSigner);
            return newSigner;
        }

        /// <summary>
        /// Case-insensitive; returns the first match, or null when there is none.
        /// </summary>
        public DocumentSigner GetBySignerType(string signerType)
        {
            foreach(DocumentSigner signer in this.Items)
            {
                if (string.Compare(signer.SignerType, signerType, true) == 0)
                {
                    return signer;
                }
            }

            return null;
        }

        //Overriden Method
        protected override void ApplySortCore(PropertyDescriptor prop, ListSortDirection direction)
        {
            // Sorts in place only when the backing store is a List. Otherwise the list is marked
            // unsorted, but the Reset event still fires.
            List<DocumentSigner> list = this.Items as List<DocumentSigner>;
            PropertyComparer<DocumentSigner> pc = null;
            if (list != null)
            {
                mSortDirection = direction;
                mSortProperty = prop;
                pc = new PropertyComparer<DocumentSigner>(prop, direction);

                list.Sort(pc);
                mSorted = true;
            }
            else
            {
                mSorted = false;
            }
            // Reset makes bound controls reread the whole list.
            OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
        }

        protected override bool SupportsSortingCore
        {
            get { return true; }
        }

        protected override bool IsSortedCore
        {
            get { return mSorted; }
        }

        /// <summary>
        /// Only clears the flag. The current order, direction and property stay, and no change
        /// event is raised.
        /// </summary>
        protected override void RemoveSortCore()
        {
            mSorted = false;
        }

        protected override ListSortDirection SortDirectionCore
        {
            get { return mSortDirection; }
        }

        protected override PropertyDescriptor SortPropertyCore
        {
            get { return mSortProperty; }
        }
    }
}
