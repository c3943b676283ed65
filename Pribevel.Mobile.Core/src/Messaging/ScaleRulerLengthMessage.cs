/*
 * Carries a ruler length; unlike most messages here, it has no sender.
 */
namespace Pribevel.Mobile.Core.Messaging
{
    public class ScaleRulerLengthMessage
    {
        public double RulerLength { get; }
        public ScaleRulerLengthMessage(double rulerLength)
        {
            RulerLength = rulerLength;
        }
    }
}
