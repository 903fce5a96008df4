/*
 * Parses Y-axis layout from XML and draws the axis labels and background on a canvas.
 * CChartYAxisData reads two background icons and up to three axis blocks, each parsed by
 * CChartSingleAxisYData into unit, maximum-value and origin text settings. CChartYAxis picks
 * either the single-axis block or the Y1/Y2 pair and fills the unit labels from Unit1 and Unit2.
 * Its run and clear then add or remove the elements it created, skipping the ones that single-axis
 * mode leaves null.
 */
using System.Windows.Controls;
using System.Xml;

namespace dalnetix.UI.Module
{
	internal class CChartSingleAxisYData
	{
		internal CTextData lblUnitData;
		internal CTextData lblMaxValueData;
		internal CTextData lblOriginData;


		public CChartSingleAxisYData(XmlReader _xml)
		{
			loadXmlData(_xml);
		}

		//*************************************************************************
		// xmlデータ取得
		//*************************************************************************
		private void loadXmlData(XmlReader _xml)
		{
			// An empty element has no children, so all three fields stay null; otherwise the
			// element's own name marks where its content ends.
			if (_xml.IsEmptyElement == false)
			{
				string endName = _xml.Name;

				while (_xml.Read())
				{
					// 子要素の終了タグでも入ってくるため、switchの前に自要素の終了で抜ける
					if (_xml.NodeType == XmlNodeType.EndElement && _xml.Name == endName)
						return;

					if (_xml.NodeType == XmlNodeType.Element)
					{
						switch (_xml.Name)
						{
							case CGlobal.XML_ELEMENT_LABEL_UNIT:
								lblUnitData = new CTextData(_xml);
								break;
							case CGlobal.XML_ELEMENT_LABEL_MAXVALUE:
								lblMaxValueData = new CTextData(_xml);
								break;
							case CGlobal.XML_ELEMENT_LABEL_ORIGIN:
								lblOriginData = new CTextData(_xml);
								break;
						}
					}
				}
			}
		}
	}


	internal class CChartYAxisData
	{
		internal CIconVectorData myIconBG1_Data;
		internal CIconVectorData myIconBG2_Data;
		internal CChartSingleAxisYData myChartAxisYData;
		internal CChartSingleAxisYData myChartAxisY1Data;
		internal CChartSingleAxisYData myChartAxisY2Data;

		internal string Unit1 {
			get;
			set;
		}
		internal string Unit2 {
			get;
			set;
		}

		internal CChartYAxisData(XmlReader _xml)
		{
			loadXmlData(_xml);
		}

		//*************************************************************************
		// xmlデータ取得
		//*************************************************************************
		private void loadXmlData(XmlReader _xml)
		{
			if (_xml.IsEmptyElement == false)
			{
				// The loop reads until the reader runs out instead of stopping at this element's
				// end tag, so a later element with a matching name replaces the field again.
				_xml.MoveToContent();

				while (_xml.Read())
				{
					XmlNodeType nType = _xml.NodeType;

					if (nType == XmlNodeType.Element)
					{
						switch (_xml.Name)
						{
							case CGlobal.XML_ELEMENT_ICO_BG1:
								myIconBG1_Data = new CIconVectorData(_xml);
								break;
							case CGlobal.XML_ELEMENT_ICO_BG2:
								myIconBG2_Data = new CIconVectorData(_xml);
								break;
							case CGlobal.XML_ELEMENT_AXIS_Y:
								myChartAxisYData = new CChartSingleAxisYData(_xml);
								break;
							case CGlobal.XML_ELEMENT_AXIS_Y1:
								myChartAxisY1Data = new CChartSingleAxisYData(_xml);
								break;
							case CGlobal.XML_ELEMENT_AXIS_Y2:
								myChartAxisY2Data = new CChartSingleAxisYData(_xml);
								break;
						}
					}
				}
			}
		}
	}

	internal class CChartYAxis
	{
		internal CIconVector icoBG;
		internal CText lblUnit1;
		internal CText lblMaxValue1;
		internal CText lblOrigin1;
		internal CText lblUnit2;
		internal CText lblMaxValue2;
		internal CText lblOrigin2;

		/// <summary>
		/// use2Axis selects the sources: false takes the first background and the single-axis block
		/// and leaves every second-axis label null; true takes the second background and both the
		/// Y1 and Y2 blocks. The chosen block must exist in the parsed data, or reading its fields
		/// throws.
		/// </summary>
		internal CChartYAxis(CChartYAxisData _data, bool use2Axis)
		{
			if (!use2Axis) {
				icoBG = new CIconVector(_data.myIconBG1_Data);

				lblUnit1 = new CText(_data.myChartAxisYData.lblUnitData);
				// Unit text is assigned from the data object after construction, on top of the
				// parsed label settings.
				lblUnit1._text = _data.Unit1;

				lblOrigin1 = new CText(_data.myChartAxisYData.lblOriginData);
				lblMaxValue1 = new CText(_data.myChartAxisYData.lblMaxValueData);
			} else {
				icoBG = new CIconVector(_data.myIconBG2_Data);

				lblUnit1 = new CText(_data.myChartAxisY1Data.lblUnitData);
				lblUnit1._text = _data.Unit1;
				lblOrigin1 = new CText(_data.myChartAxisY1Data.lblOriginData);
				lblMaxValue1 = new CText(_data.myChartAxisY1Data.lblMaxValueData);

				lblUnit2 = new CText(_data.myChartAxisY2Data.lblUnitData);
				lblUnit2._text = _data.Unit2;
				lblOrigin2 = new CText(_data.myChartAxisY2Data.lblOriginData);
				lblMaxValue2 = new CText(_data.myChartAxisY2Data.lblMaxValueData);
			}
		}

		/// <summary>
		/// The null checks let one method serve both the single-axis and the two-axis layout.
		/// </summary>
		internal void run(Canvas _parent)
		{
			if (icoBG != null)
			{
				icoBG.run(_parent);
			}

			if (lblUnit1 != null)
			{
				lblUnit1.run(_parent);
			}

			if (lblOrigin1 != null)
			{
				lblOrigin1.run(_parent);
			}

			if (lblMaxValue1 != null)
			{
				lblMaxValue1.run(_parent);
			}

			if (lblUnit2 != null)
			{
				lblUnit2.run(_parent);
			}

			if (lblOrigin2 != null)
			{
				lblOrigin2.run(_parent);
			}

			if (lblMaxValue2 != null)
			{
				lblMaxValue2.run(_parent);
			}
		}

		/// <summary>
		/// Each reference is nulled after clearing, so a repeated clear or a later run skips those
		/// parts; a new CChartYAxis is needed to show the axis again.
		/// </summary>
		internal void clear()
		{
			if (icoBG != null)
			{
				icoBG.clear();
				icoBG = null;
			}

			if (lblUnit1 != null)
			{
				lblUnit1.clear();
				lblUnit1 = null;
			}

			if (lblOrigin1 != null)
			{
				lblOrigin1.clear();
				lblOrigin1 = null;
			}

			if (lblMaxValue1 != null)
			{
				lblMaxValue1.clear();
				lblMaxValue1 = null;
			}

			if (lblUnit2 != null)
			{
				lblUnit2.clear();
				lblUnit2 = null;
			}

			if (lblOrigin2 != null)
			{
				lblOrigin2.clear();
				lblOrigin2 = null;
			}

			if (lblMaxValue2 != null)
			{
				lblMaxValue2.clear();
				lblMaxValue2 = null;
			}
		}
	}
}
