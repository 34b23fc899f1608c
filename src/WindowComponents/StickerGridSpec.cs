using System.Collections.Generic;

namespace WindowComponents
{
    /// <summary>
    /// The object's stickers (its traits and needs, as the build menu cards show them for its
    /// spec), hidden when it has none.
    /// </summary>
    public class StickerGridSpec : Layout, IWindowComponent
    {
        StickerGrid grid;

        public override void CreateUI()
        {
            base.CreateUI();
            Vertical().Padding(11, 11, 5, 5).Width(295f);
            Add(out grid).SetCellCapAndSpacingFactor(48, 0.1f).Height(100f).Finish();
            gameObject.SetActive(false);
        }

        public override void Style()
        {
            base.Style();
        }

        public void UpdateValues(ObjectData o)
        {
            List<StickerData> stickers = o.GetMany<StickerData>(Events.GetStickers);
            bool any = stickers != null && stickers.Count > 0;
            RenderThread.Do(() => gameObject.SetActive(any));
            if (any)
            {
                grid.SetObject(o);
            }
        }

        public void PostDismiss()
        {
            gameObject.SetActive(false);
        }
    }
}
