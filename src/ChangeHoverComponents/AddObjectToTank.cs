/*
 * Fills the changes section of the hover panel: six stat columns for points and load, a tag line,
 * and likes and dislikes blocks. UpdateValues is called from ChangeHover's model-thread work. It
 * reads either the held object or the held spec and measures the point change by comparing the
 * target's point sums with and without the addition. It then collects every text in one SetText
 * batch that is applied on the render thread. When the target has no tank, the component hides
 * itself instead.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ChangeHoverComponents
{
    /// <summary>
    /// Displays info on what is changing for bioload, point totals (ecology, prestige, science).
    /// Does not move the object.
    /// </summary>
    public class AddObjectToTank : Layout, IChangeHoverComponent
    {
        StatColumn ecology;
        StatColumn science;
        StatColumn prestige;

        StatColumn bioload;
        StatColumn mechanical;
        StatColumn biological;

        TextWrapper tags;

        MiniTitle likesTitle;
        TextWrapper likes;
        MiniTitle dislikesTitle;
        TextWrapper dislikes;

        public AddObjectToTank() : base() { }

        public override void CreateUI()
        {
            // Gives each instance its own key for the RenderThread.Do calls in UpdateValues.
            id = GetInstanceID().ToString();

            // Run this after assigning id because child classes rely on parent assignment of id
            base.CreateUI();

            Vertical().Add<Spacer>().Height(18f).Finish();

            Add<MiniTitle>().Text(SS.Get("changes")).Margin(10, 10, 0, 0).Padding(30f, 30f, 0f, 0f).Finish();

            // The style opened on this row applies to all six columns and is closed inside the
            // block.
            using (var layout = Add<Layout>().Horizontal().DisableChildForceExpandWidth().Padding(30f, 30f, 0f, 0f).ChildAlignment(TextAnchor.UpperCenter).Width(100f).OpenStyle(StyleSheet.ChangeHoverStatColumns))
            {
                layout.Add<StatColumn>(out ecology).Finish();
                layout.Add<StatColumn>(out science).Finish();
                layout.Add<StatColumn>(out prestige).Finish();

                layout.Add<StatColumn>(out bioload).Finish();
                layout.Add<StatColumn>(out mechanical).Finish();
                layout.Add<StatColumn>(out biological).Finish();

                layout.CloseStyle();
            }

            Add<TextWrapper>(out tags).Margin(22f, 22f, 10f, 20f).Finish();

            // Opened around both titles and both texts and closed at the end, with the Likes and
            // Dislikes styles nested inside it.
            OpenStyle(StyleSheet.LikesDislikes);

            Add<MiniTitle>(out likesTitle).Text(SS.Get("likes")).Margin(10, 10, 0, 0).Padding(30f, 30f, 0f, 0f).Finish();

            OpenStyle(StyleSheet.Likes);
            Add<TextWrapper>(out likes).Margin(22f, 22f, 10f, 20f).Finish();
            CloseStyle();

            Add<MiniTitle>(out dislikesTitle).Text(SS.Get("dislikes")).Margin(10, 10, 0, 0).Padding(30f, 30f, 0f, 0f).Finish();

            OpenStyle(StyleSheet.Dislikes);
            Add<TextWrapper>(out dislikes).Margin(22f, 22f, 10f, 20f).Finish();
            CloseStyle();

            CloseStyle();
            Finish();
        }

        public override void Style()
        {
            base.Style();
        }

        public void UpdateValues(ObjectData hoverObject, ObjectData objectInHand, ObjectSpec specInHand)
        {
            if (hoverObject.tank != null)
            {
                var set = SetText.Get();

                // The pool's current bioload, plus the size being added, is compared with the tank
                // volume further down.
                SystemPool pool = ModelThread.model.systemManager.GetPoolByNodeObject(hoverObject);

                // Baseline sums; each change is the sum with the addition minus this.
                PointValueSet fids = hoverObject.pointGenerator.GetPointSums();

                PointValueSet changeFids = null;

                // Everything starts at zero, so a held item without chemistry, animal data or
                // AnimalStats shows zero in those columns.
                double mech = 0d;
                double bio = 0d;
                double size = 0d;

                double changeEco = 0d;
                double changeSci = 0d;
                double changePres = 0d;

                string likesString = null;
                string dislikesString = null;
                string change_tags = null;

                // ChangeHover sets only one of objectInHand and specInHand; if both were set, the
                // spec branch runs second and its values win.
                if (objectInHand != null)
                {
                    if (objectInHand.chemistry != null)
                    {
                        // A held object uses its live chemistry and current animal size, while a
                        // spec uses its base chemistry values and starting size.
                        mech = objectInHand.chemistry.GetMechanical();
                        bio = objectInHand.chemistry.GetNitrateReacting();
                    }

                    if (objectInHand.animal != null)
                    {
                        size = objectInHand.animal.size;
                    }

                    if (objectInHand.Get<AnimalStats>(Events.GetAnimalStats) != null)
                    {
                        // Example: ecology of 12 now and 15 with the object added gives a
                        // changeEco of 3.
                        changeFids = hoverObject.pointGenerator.GetPointSumsWithAddition(objectInHand);

                        changeEco = changeFids[PointType.Ecology] - fids[PointType.Ecology];
                        changeSci = changeFids[PointType.Science] - fids[PointType.Science];
                        changePres = changeFids[PointType.Prestige] - fids[PointType.Prestige];
                    }

                    // Tags come from the object's spec even when it has no AnimalStats.
                    change_tags = objectInHand.GetSpec().GetTagsString();
                }

                if (specInHand != null)
                {
                    if (specInHand.chemistry != null)
                    {
                        mech = specInHand.chemistry.mechanical;
                        bio = specInHand.chemistry.nitrateReacting;
                    }

                    if (specInHand.animal != null)
                    {
                        size = specInHand.animal.startingSize;
                    }

                    if (specInHand.Get<AnimalStats>(Events.GetAnimalStats) != null)
                    {
                        changeFids = hoverObject.pointGenerator.GetPointSumsWithAddition(specInHand);

                        changeEco = changeFids[PointType.Ecology] - fids[PointType.Ecology];
                        changeSci = changeFids[PointType.Science] - fids[PointType.Science];
                        changePres = changeFids[PointType.Prestige] - fids[PointType.Prestige];
                    }

                    change_tags = specInHand.GetTagsString();
                }

                // Example: a bioload of 40 plus a size of 15 exceeds a volume of 50, so the size
                // text is wrapped in a colour tag; at a volume of 60 it is plain.
                if (pool.bioload + size > hoverObject.tank.GetVolume())
                {
                    set.Add(bioload, StatColumn.GetText("size", $"<#f00>{size.ToString("+ 0")}</color>"), size > 0);
                }
                else
                {
                    set.Add(bioload, StatColumn.GetText("size", $"{size.ToString("+ 0")}"), size > 0);
                }

                // The flag passed with each stat entry is true only for positive amounts; for the
                // likes and dislikes lines it is true only when there is text.
                set.Add(mechanical, StatColumn.GetText("mechanical", mech, "+ 0.0"), mech > 0);
                set.Add(biological, StatColumn.GetText("biological", bio, "+ 0.0"), bio > 0);

                set.Add(ecology, StatColumn.GetText("ecology", changeEco, "+ 0"), changeEco > 0);
                set.Add(science, StatColumn.GetText("science", changeSci, "+ 0"), changeSci > 0);
                set.Add(prestige, StatColumn.GetText("prestige", changePres, "+ 0"), changePres > 0);

                set.Add(likes, likesString, likesString != null && likesString != string.Empty);
                set.Add(dislikes, dislikesString, dislikesString != null && dislikesString != string.Empty);
                set.Add(tags, change_tags, tags != null);

                set.DoOnRenderThread();

                RenderThread.Do(this.id, () =>
                {
                    this.gameObject.SetActive(true);

                    // Each title shows only when its text is non-empty, matching the flag given to
                    // that text above.
                    likesTitle.gameObject.SetActive(likesString != null && likesString != string.Empty);
                    dislikesTitle.gameObject.SetActive(dislikesString != null && dislikesString != string.Empty);
                });
            }
            else
            {
                // A target without a tank has no bioload or points to preview, so the section is
                // hidden.
                RenderThread.Do(this.id, () =>
                {
                    this.gameObject.SetActive(false);
                });
            }
        }

        private string SetChangeTags(string text)
        {
            return text;
        }
    }
}
