/*
 * Decides whether the current UI culture reads right to left. Each instance works this out on the
 * first access of FlowDirection and caches the result. Cultures whose language name is ar, he or
 * fa give right to left, and any other culture gives left to right.
 */
using System.Windows;
using System.Threading;
using System.Globalization;

namespace Facebook.Utils
{
    public class FlowDirectionHelper
    {
        /// <summary>
        /// Guards the lazy computation: flowDirection holds a meaningful value only after this
        /// becomes true.
        /// </summary>
        private bool isFlowDirectionSet = false;
        private FlowDirection flowDirection;

        public FlowDirection FlowDirection 
        { 
            get 
            {
                // The culture is read on first access only, so this instance does not see a later
                // change to CurrentUICulture.
                if (!this.isFlowDirectionSet)
                {
                    this.flowDirection = this.CheckFlowDirection();
                    this.isFlowDirectionSet = true;
                }

                return this.flowDirection;
            } 
        }

        /// <summary>
        /// Both properties go through FlowDirection, so reading either one triggers the first
        /// culture check.
        /// </summary>
        public bool IsRightToLeft { get { return this.FlowDirection == FlowDirection.RightToLeft; } }
        public bool IsLeftToRight { get { return this.FlowDirection == FlowDirection.LeftToRight; } }

        private FlowDirection CheckFlowDirection()
        {
            CultureInfo currentCulture = Thread.CurrentThread.CurrentUICulture;

            FlowDirection direction;
            // For a specific culture such as ar-SA, the parent name ar is matched, so every
            // regional variant of the listed languages is caught.
            if (!currentCulture.IsNeutralCulture)
            {
                switch (currentCulture.Parent.Name)
                {
                    case "ar":
                    case "he":
                    case "fa":
                        direction = FlowDirection.RightToLeft;
                        break;
                    default:
                        direction = FlowDirection.LeftToRight;
                        break;
                }
            }
            else
            {
                // A neutral culture has no parent of its own language, so its own name is checked.
                direction = (currentCulture.Name == "ar" || currentCulture.Name == "he" || currentCulture.Name == "fa")
                    ? FlowDirection.RightToLeft
                    : FlowDirection.LeftToRight;
            }

            return direction;
        }
    }
}
