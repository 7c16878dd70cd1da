/*
 * Holds one list of LineItemCountTreeEntity objects, made empty in the constructor and handed out
 * by reference, so callers change it directly.
 */
namespace DocumentsCorePackServerConfig.Classes
{
    using System.Collections.Generic;
    using DocumentsCorePackServerConfig.Classes;

	class LineItemCountTreeStore
	{
		List<LineItemCountTreeEntity> entities;

		public LineItemCountTreeStore()
		{
			 entities = new List<LineItemCountTreeEntity>();
		}

		public List<LineItemCountTreeEntity> LineItemFormattingEntityList
		{
			get { return entities; }
		}
	}

}
