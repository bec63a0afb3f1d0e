/*
 * Draws costume thumbnails on request and keeps the results for reuse. A ThumbnailRequest is
 * answered from the cache unless it asks for a rerender. Otherwise the handler follows the costume
 * to its character, then to that character's spine data, then to the renderer registered for that
 * body type. Successful sprites are cached per CostumeItem until the module is unregistered.
 */
using System.Collections.Generic;
using Melvezo;
using MT.Common;
using MT.Model;
using UnityEngine;

namespace MT
{
    /// <summary>
    /// Gives the thumbnail of a costume, drawn by the renderer of its character's body type and
    /// kept until the town is left (unless asked without caching, or to draw again).
    /// </summary>
    public class CostumeThumbnailModule : Module
    {
        /// <summary>
        /// Sent to Handler; Sprite is filled on reply, and the result is true only when a sprite
        /// was found or drawn.
        /// </summary>
        public class ThumbnailRequest : SuccessRequestBase
        {
            public CostumeItem Item;
            public bool Rerendering;
            public bool WithoutCaching;
            [Reply] public Sprite Sprite;
        }

        private readonly Dictionary<CostumeItem, Sprite> cache = new Dictionary<CostumeItem, Sprite>();
        /// <summary>
        /// Find takes the first renderer with a matching BodyType, so if two renderers share a body
        /// type, list order decides which one is used.
        /// </summary>
        private readonly List<CostumeThumbnailRenderer> renderers = new List<CostumeThumbnailRenderer>
        {
            new HumanCostumeThumbnailRenderer(BodyType.Female),
            new HumanCostumeThumbnailRenderer(BodyType.Male),
            new Cat01CostumeThumbnailRenderer(),
        };

        public override void OnUnregistering()
        {
            cache.Clear();
        }

        [RequestHandler]
        private void Handler(ThumbnailRequest req)
        {
            // Rerendering skips only the cache read; a fresh sprite still replaces the cached one
            // unless WithoutCaching is set.
            if (!req.Rerendering && cache.TryGetValue(req.Item, out var cached))
            {
                req.Sprite = cached;
                req.ReplyResult(true);
                return;
            }

            // A missing character row, spine row or matching renderer leaves Sprite null and
            // replies false.
            var characterRow = GameDB.CharacterTable[req.Item.CharacterId];
            var spineRow = characterRow == null ? null : SpineDB.GetOrDefault(characterRow.Spine);
            var renderer = spineRow == null ? null : renderers.Find(x => x.BodyType == spineRow.Info.BodyType);
            req.Sprite = renderer?.RenderToSprite(req.Item);
            // Failed renders are never cached, so a later request for the same item tries to draw
            // it again.
            if (req.Sprite != null && !req.WithoutCaching) cache[req.Item] = req.Sprite;
            req.ReplyResult(req.Sprite != null);
        }
    }
}
