/*
 * The delegate types of AVFader's events, with the signatures AVFader raises them with:
 * ValueChanged(this), ValueChangeFinished(this) and CustomTickLabel(this, value, ref major), which
 * returns the tick's label text or null for LabelFormat.
 */
namespace EvvaTo {
    public delegate void ValueChangedEventHandler(object sender);

    public delegate void ValueChangeFinishedEventHandler(object sender);

    public delegate string CustomTickLabelEventHandler(object sender, double value, ref bool major);
}
