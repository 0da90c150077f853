/*
 * Reads holiday settings from XML, where each row adds one param/value pair to the HolidayData
 * with that row's id, and exposes the running holiday through static properties. Every public
 * getter first calls UpdateHolidays. That call recomputes the active holiday and its per-monster
 * tables only after the server clock passes a cached boundary time. freezeUpdate holds the current
 * state fixed. When no holiday is running, getters return neutral defaults. The constructor must
 * run first, since the lazy holiday list goes through the static instance.
 */
using System.Collections.Generic;
using System;

	public class HolidayDataHelper : XMLHandler
	{
		//ctor
		public HolidayDataHelper(bool read_xml)
		{
		_initPaths("XLS/Holidays.xlsx", "XML/Holidays");
			_instance = this;
			
			if(read_xml)
				ReadObjectsListFromXml();
		}

		#region static

		private static HolidayDataHelper _instance;

		private static bool _freezeUpdate = false;
		private static DateTime _nextUpdateTime = DateTime.MinValue;
		private static Dictionary<int, float> _paramMultipliers = new Dictionary<int, float>();
		private static Dictionary<int, float> _eventMonsters = new Dictionary<int, float>();

		private List<HolidayData> _holidayList;
		private static List<HolidayData> holidayList
		{
			get
			{ 
				// Loading goes through ReadObjectsListFromXml, which fills _holidayList on the
				// shared instance.
				if (_instance._holidayList == null)
				{
					_instance.ReadObjectsListFromXml();
				}

				return _instance._holidayList; 
			}
		}

		#endregion

		#region main impl

		public override void ReadObjectsListFromXml()
		{
			base.ReadObjectsListFromXml();
			_holidayList = ReadXml();
		}

		public override void SaveToXML()
		{
			MyDataTable myDataTable = Read_XLS(_xlsPath, "List_1");
			WriteDataTableToXml(myDataTable, _fullXmlPath);
		}

		private List<HolidayData> ReadXml()
		{
			List<HolidayData> result = new List<HolidayData>();

			List<ColumnItem> columns = new List<ColumnItem>();	
			
			ColumnItem column1 = new ColumnItem("id", typeof(string));
			ColumnItem column2 = new ColumnItem("param", typeof(string));
			ColumnItem column3 = new ColumnItem("value", typeof(string));

			columns.Add(column1);
			columns.Add(column2);
			columns.Add(column3);
			
			MyDataTable dataTable = _readXml(columns);

			for(int i = 0; i < dataTable.Rows.Count; i++)
			{
				MyDataRow dataRow = dataTable.Rows[i];

				// Rows with an empty first cell are skipped; any other row needs an integer id, or
				// int.Parse throws.
				if (!string.IsNullOrEmpty(dataRow.ItemArray[0].ToString()))
				{
					int id = int.Parse(dataRow.GetValueByColumn("id").ToString());
					string param = dataRow.GetValueByColumn("param").ToString();
					string value = dataRow.GetValueByColumn("value").ToString();

					// Rows sharing an id merge into one HolidayData. For example, rows (3, a, x)
					// and (3, b, y) give one holiday 3 with both params added in row order.
					HolidayData holiday = result.Find(x => x.id == id);
					if (holiday == null)
					{
						holiday = new HolidayData(id);
						result.Add(holiday);
					}

					holiday.AddParam(param, value);
				}
			}
			return result;
		}

		#endregion

		#region public

		public static bool freezeUpdate
		{
			get { return _freezeUpdate; }
			set 
			{ 
				// The state is refreshed before the flag changes, so freezing captures an
				// up-to-date holiday. Unfreezing leaves the refresh to the next getter call,
				// because the refresh is still skipped at this point.
				UpdateHolidays();
				_freezeUpdate = value; 
			}
		}

		private static void UpdateHolidays()
		{
			if (freezeUpdate)
				return;

			// Cached results stay valid until _nextUpdateTime, the earliest future start or end
			// seen in the last scan.
			if (_nextUpdateTime > UserDataStorage.serverNowTime)
				return;

			_paramMultipliers = new Dictionary<int, float>();
			_eventMonsters = new Dictionary<int, float>();
			_curHoliday = null;
			// MaxValue means no refresh is due unless the scan below finds a future boundary; if
			// it finds none, the results stay fixed from then on.
			_nextUpdateTime = DateTime.MaxValue;

			foreach (HolidayData holiday in holidayList)
			{
				if (holiday.endDate < _nextUpdateTime && holiday.endDate > UserDataStorage.serverNowTime)
					_nextUpdateTime = holiday.endDate;

				if (holiday.startDate < _nextUpdateTime && holiday.startDate > UserDataStorage.serverNowTime)
					_nextUpdateTime = holiday.startDate;

				// Start is inclusive and end exclusive. The first active holiday in list order
				// wins and the loop stops there, so later holidays' boundaries never lower
				// _nextUpdateTime. For example, an active first holiday ending 12:00 sets the next
				// refresh to 12:00 even if a later-listed one starts at 11:00.
				if (holiday.startDate <= UserDataStorage.serverNowTime && holiday.endDate > UserDataStorage.serverNowTime)
				{
					_curHoliday = holiday;

					foreach (int item in holiday.paramMonsters)
					{ 
						// Monster ids must be unique here, since Dictionary.Add throws on a
						// repeated key.
						_paramMultipliers.Add(item, holiday.paramMultiplier);
					}

					if (holiday.eventMonsters != null)
					foreach (int item in holiday.eventMonsters)
					{ 
						// Event monsters get the same paramMultiplier as the param monsters.
						_eventMonsters.Add(item, holiday.paramMultiplier);
					}

					break;
				}
			}
		}

		public static string resourceName
		{
			get
			{ 
				UpdateHolidays();
				return _curHoliday == null ? string.Empty : _curHoliday.resourceName;
			}
		}

		public static string resourceSprite
		{
			get
			{ 
				UpdateHolidays();
				return _curHoliday == null ? string.Empty : _curHoliday.resourceSprite;
			}
		}		
		public static string resourceSpriteSmall
		{
			get
			{ 
				UpdateHolidays();
				return _curHoliday == null ? string.Empty : _curHoliday.resourceSpriteSmall;
			}
		}

		public static string resourceSpriteFont
		{
			get
			{ 
				UpdateHolidays();
				return _curHoliday == null ? string.Empty : _curHoliday.resourceSpriteFont;
			}
		}

		public static float monsterEventChanceMin
		{
			get
			{ 
				UpdateHolidays();
				return _curHoliday == null ? 0 : _curHoliday.monsterEventChanceMin;
			}
		}

		public static float monsterEventChanceMax
		{
			get
			{ 
				UpdateHolidays();
				return _curHoliday == null ? 0 : _curHoliday.monsterEventChanceMax;
			}
		}

		public static List<int> eventMonsters
		{
			get
			{ 
				UpdateHolidays();
				return _curHoliday == null ? new List<int>() : _curHoliday.eventMonsters;
			}
		}

		public static float paramMultiplier
		{
			get
			{ 
				UpdateHolidays();
				return _curHoliday == null ? 1 : _curHoliday.paramMultiplier;
			}
		}

		public static float resourceDropChance
		{
			get
			{ 
				UpdateHolidays();
				if (_curHoliday == null) return 0;
				UserDataStorage.UpdateHolidayReduction();
				// The base chance drops by holidayReduction steps of resourceDropReduction, for
				// example 0.5 − 2 × 0.1 = 0.3. UpdateHolidayReduction runs first so the step count
				// is current.
				return _curHoliday.resourceDropChance - UserDataStorage.holidayReduction*reductionValue;
			}
		}

		public static int reductionTime
		{
			get
			{ 
				UpdateHolidays();
				return _curHoliday == null ? 0 : _curHoliday.resourceReductionTimer;
			}
		}
		
		private static float reductionValue
		{
			get
			{ 
				UpdateHolidays();
				return _curHoliday == null ? 0 : _curHoliday.resourceDropReduction;
			}
		}

		public static int curHolidayId
		{
			get
			{ 
				UpdateHolidays();
				return _curHoliday == null ? 0 : _curHoliday.id;
			}
		}

		public static float resourceAmmountMultiplier
		{
			get
			{ 
				UpdateHolidays();
				// With no holiday this returns 0, unlike paramMultiplier, which defaults to 1.
				return _curHoliday == null ? 0 : _curHoliday.resourceAmmountMultiplier;
			}
		}

		public static float GetParamMultiplier(int id)
		{
			UpdateHolidays();
			if (IsParamMonsters(id))
			{
				// Reached only for ids present in the table, so the indexer cannot miss.
				return _paramMultipliers[id];
			}
			return 1;

		}
		public static bool IsEventMonster(int id)
		{
			UpdateHolidays();
			return _eventMonsters.ContainsKey(id);
		}

		
		public static bool IsParamMonsters(int id)
		{
			UpdateHolidays();
			return _paramMultipliers.ContainsKey(id);
		}

		private static HolidayData _curHoliday;
		#endregion
	}
