// Not part of AutoCAD's .NET API: the calls a test or the host example uses to build a drawing in
// the AutoCAD stand-in, answer its editor's prompts and read back what it was told.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;

namespace AutoCADStandIn
{
    public static class HostSetup
    {
        static Database Db => Application.DocumentManager.MdiActiveDocument.Database;

        /// <summary>
        /// Makes a new, empty drawing the active document (layer "0", text style "Standard", model
        /// space) and clears queued answers, messages and alerts.
        /// </summary>
        public static Document NewDocument(string fileName = "Drawing1.dwg")
        {
            Editor.Answers.Clear();
            Editor.Answerer = null;
            Editor.Messages.Clear();
            Autodesk.AutoCAD.ApplicationServices.Core.Application.Alerts.Clear();
            return Application.DocumentManager.MdiActiveDocument = new Document(new Database(fileName));
        }

        /// <summary>The layer's id, adding the layer when the drawing has none of that name.</summary>
        public static ObjectId AddLayer(string name, bool off = false, bool frozen = false, bool locked = false)
        {
            var table = (LayerTable)Db.LayerTableId.O;
            return table.Has(name) ? table[name] : table.Add(new LayerTableRecord { Name = name, IsOff = off, IsFrozen = frozen, IsLocked = locked });
        }

        /// <summary>Appends the entity to model space on the layer (added when missing).</summary>
        public static ObjectId Add(Entity entity, string layer = "0")
        {
            entity.LayerId = AddLayer(layer);
            return ((BlockTableRecord)Db.CurrentSpaceId.O).AppendEntity(entity);
        }

        /// <summary>
        /// Defines a block from the entities (AttributeDefinitions among them are its attributes);
        /// dynamic properties, given as name and default value, make it a dynamic block.
        /// </summary>
        public static ObjectId DefineBlock(string name, IDictionary<string, object> dynamicProperties, params Entity[] entities)
        {
            var block = new BlockTableRecord { Name = name };
            var id = ((BlockTable)Db.BlockTableId.O).Add(block);
            foreach (var e in entities) block.AppendEntity(e);
            foreach (var p in dynamicProperties ?? new Dictionary<string, object>())
                block.Bag<List<DynamicBlockReferenceProperty>>("Props").Add(new DynamicBlockReferenceProperty { PropertyName = p.Key, Value = p.Value });
            return id;
        }

        /// <summary>
        /// Inserts the block into model space, turned by rotation (radians). A dynamic block gets an anonymous variant block
        /// ("*U..") holding a copy of its entities, or the given geometry, and its property
        /// defaults with the given values put over them. Each attribute definition gives an
        /// attribute, its text taken from attributes by tag or else the definition's default.
        /// </summary>
        public static ObjectId Insert(string block, Point3d position, double rotation = 0, IDictionary<string, object> properties = null,
            IDictionary<string, string> attributes = null, Entity[] geometry = null, string layer = "0")
        {
            var table = (BlockTable)Db.BlockTableId.O;
            var definition = (BlockTableRecord)table[block].O;
            var props = definition.Bag<List<DynamicBlockReferenceProperty>>("Props");
            var reference = new BlockReference(position, definition.ObjectId) { Rotation = rotation };
            if (props.Count > 0)
            {
                var variant = new BlockTableRecord { Name = "*U" + Db.Objs.Count, Origin = definition.Origin };
                table.Add(variant);
                foreach (var e in geometry ?? definition.Cast<ObjectId>().Select(i => (Entity)i.O.Clone()).ToArray()) variant.AppendEntity(e);
                reference.P["Btr"] = variant.ObjectId;
                reference.P["Dyn"] = definition.ObjectId;
                foreach (var p in props)
                    reference.Bag<List<DynamicBlockReferenceProperty>>("Props").Add(new DynamicBlockReferenceProperty
                    { PropertyName = p.PropertyName, Value = properties != null && properties.TryGetValue(p.PropertyName, out var v) ? v : p.Value });
            }
            var id = Add(reference, layer);
            foreach (var d in definition.Cast<ObjectId>().Select(i => i.O).OfType<AttributeDefinition>())
            {
                var a = new AttributeReference
                {
                    Tag = d.Tag, Position = d.Position, Height = d.Height, Rotation = d.Rotation, LayerId = d.LayerId,
                    TextString = attributes != null && attributes.TryGetValue(d.Tag, out var s) ? s : d.TextString,
                };
                a.Transform(reference.BlockTransform);
                reference.AttributeCollection.AppendAttribute(a);
            }
            return id;
        }

        /// <summary>
        /// Queues answers for the editor's next prompts: ObjectId[] for a selection, an ObjectId
        /// for an entity, a string for a string, a PromptStatus to end a prompt with it, or a
        /// Func&lt;object&gt; giving one of these when the prompt comes.
        /// </summary>
        public static void Answer(params object[] answers)
        {
            foreach (var a in answers) Editor.Answers.Enqueue(a);
        }

        /// <summary>Answers prompts when no answer is queued (it gets the prompt's text).</summary>
        public static Func<string, object> Answerer { set => Editor.Answerer = value; }

        public static IReadOnlyList<string> Messages => Editor.Messages;
        public static IReadOnlyList<string> Alerts => Autodesk.AutoCAD.ApplicationServices.Core.Application.Alerts;

        /// <summary>The object itself, read without a transaction (erased ones too).</summary>
        public static T Get<T>(ObjectId id) where T : DBObject => (T)id.O;

        /// <summary>The live entities of the active drawing's model space.</summary>
        public static ObjectId[] ModelSpaceIds() => ((BlockTableRecord)Db.CurrentSpaceId.O).Cast<ObjectId>().ToArray();
    }
}
