using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Graphics;
using Microsoft.Xna.Framework.Content.Pipeline.Processors;

namespace BlocktPipeline
{
    /// <summary>
    /// Gives every mesh of a block model its own instance of the block effect (Effects/block.fx),
    /// which declares the parameters Block.Draw sets.
    /// </summary>
    [ContentProcessor(DisplayName = "Blockt Block Model")]
    public class BlockModelProcessor : ModelProcessor
    {
        protected override MaterialContent ConvertMaterial(MaterialContent material, ContentProcessorContext context)
        {
            EffectMaterialContent effectMaterial = new EffectMaterialContent { Name = material.Name, Identity = material.Identity };
            effectMaterial.CompiledEffect = context.BuildAsset<EffectContent, CompiledEffectContent>(
                new ExternalReference<EffectContent>("../Effects/block.fx", material.Identity), "GlslEffectProcessor", null, "EffectImporter", "Effects/block");
            return base.ConvertMaterial(effectMaterial, context);
        }
    }
}
