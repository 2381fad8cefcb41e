/*
 * StackLayout that can hold back re-measuring while children change: between BeginUpdate and
 * UpdateFinished measure requests are dropped, and UpdateFinished then issues one.
 */
using Xamarin.Forms;

namespace Nortetec.Controls {
    class CustomStackLayout : StackLayout {
        private bool _isUpdate;

        public void BeginUpdate()
        {
            _isUpdate = true;
        }

        public void UpdateFinished()
        {
            _isUpdate = false;
            InvalidateMeasure();
        }
        protected override void InvalidateMeasure()
        {
            if (!_isUpdate)
            {
                base.InvalidateMeasure();
            }
        }

    }
}
