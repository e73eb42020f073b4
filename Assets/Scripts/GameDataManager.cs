/*
 * Loads game data from XML text and keeps settings and saves on disk. LoadChapter validates
 * chapter XML against an XSD and walks it with a forward-only XmlReader through nested Parse
 * methods. Each of these reads until its own closing tag and returns a success flag, and together
 * they fill the caller's units dictionary, ChapterConfig and the standalone and chained
 * auto-change maps. Most parse errors only clear the flag, and reading goes on. The static
 * curParsedGameScene carries the enclosing scene into the states parsed inside it, while
 * LoadStrings and LoadSounds fill jagged lists keyed by two-part ids that SetStrings and SetSounds
 * turn into arrays. The file half finds or creates a fixed folder under the user's
 * application-data directory, then reads and writes params.conf and numbered per-profile saves,
 * shifting older saves up before each write.
 */
using System;

using System.IO;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;

using UnityEngine;

public static class GameDataManager {

   static string[] xmlContents;

   /// <summary>
   /// Scene named by the &lt;scene&gt; element currently open inside units_collection, or null
   /// outside one; ParseUnitState copies it into each non-internal state as its scene hint, so a
   /// unit picks up the scene it is nested in.
   /// </summary>
   static HogScene curParsedGameScene;
   static Dictionary<string, int> saveFileTable;
   static Dictionary<string, int> unitsTable;
   static Dictionary<string, int> requiredSymsTable;
   static Dictionary<string, int> providedSymsTable;
   static Dictionary<string, int> onChangeSymsTable;
   static Dictionary<string, int> onTriggersThisTable;
   static Dictionary<string, int> onTriggersChangeTable;
   static Dictionary<string, int> errorMessagesTable;
   static Dictionary<string, int> contextMessagesTable;
   static Dictionary<string, int> unitStatesTable;
   static Dictionary<string, int> nextStatesLinkageTable;
   static Dictionary<string, int> staloneUnitsChangesTable;
   static Dictionary<string, int> chainedUnitsChangesTable;
   static Dictionary<string, int> preloadsTable;
   static Dictionary<string, int> errCallBacksTable;
   static Dictionary<string, int> contexCallBacksTable;
   static Dictionary<string, int> errParamsTable;
   static Dictionary<string, int> contextParamsTable;
   static Dictionary<string, int> stringsTable;
   /// <summary>
   /// Splits two-part ids such as "3_17" into their first and second index; message, string and
   /// sound ids all use this form.
   /// </summary>
   static readonly char[] stringsIdDelim = new char[] { '_' };

   /// <summary>
   /// Copies the name attribute into the ref target; when it is missing or empty the target keeps
   /// whatever value it had and false is returned.
   /// </summary>
   static bool ParseInterfaceBundleName( XmlReader reader, ref string interfaceBundleName ) {
      string name = reader.GetAttribute( "name" );
      if( string.IsNullOrEmpty( name ) ) {
         return false;
      }
      interfaceBundleName = name;
      return true;
   }

   /// <summary>
   /// Same rule as ParseInterfaceBundleName: an empty or missing name leaves the target unchanged
   /// and returns false.
   /// </summary>
   static bool ParseInventoryBundleName( XmlReader reader, ref string inventoryBundleName ) {
      string name = reader.GetAttribute( "name" );
      if( string.IsNullOrEmpty( name ) ) {
         return false;
      }
      inventoryBundleName = name;
      return true;
   }

   /// <summary>
   /// Same rule as the bundle-name readers: an empty or missing name leaves the target unchanged
   /// and returns false.
   /// </summary>
   static bool ParseOnStartTrigger( XmlReader reader, ref string onStartTrigger ) {
      string name = reader.GetAttribute( "name" );
      if( string.IsNullOrEmpty( name ) ) {
         return false;
      }
      onStartTrigger = name;
      return true;
   }

   /// <summary>
   /// The name attribute, possibly null, goes straight to HogScene.Parse, and a null result counts
   /// as failure; the out parameter receives that result either way, so callers writing into a
   /// config field get null there on failure.
   /// </summary>
   static bool ParseSceneAttrs( XmlReader reader, out HogScene sceneDefinition ) {
      bool isSuccess = true;
      string id = reader.GetAttribute( "name" );
      sceneDefinition = HogScene.Parse( id );
      if( sceneDefinition == null ) {
         isSuccess = false;
      }
      return isSuccess;
   }

   /// <summary>
   /// Reads the children of one symbol block (required, provided, on-change or trigger lists) and
   /// appends each lowercased name to symsStorage. When ids is given, it also adds one Errors
   /// holder per name, so error entries that follow a symbol attach to the symbol read last. It
   /// returns while positioned on the block's closing tag.
   /// </summary>
   static bool ParseUnitSyms( XmlReader reader, List<string> symsStorage, List<LogicalUnit.State.Errors> ids ) {
      bool isSuccess = true;
      while( reader.Read() ) {
         if( reader.NodeType == XmlNodeType.Element ) {
            switch( reader.Name ) {
            case "error_message":
               StringsHelper msgId;
               string actName;
               if( !ParseUnitMsgParams( reader, out msgId, out actName ) ) {
                  isSuccess = false;
               } else {
                  // Attaches to the Errors entry of the most recently read symbol, so error
                  // messages must come after the symbol they describe.
                  ids[ids.Count - 1].AddMessage( actName, msgId );
               }
               break;
            case "errors":
               if( !ParseErrors( reader, ids[ids.Count - 1] ) ) {
                  isSuccess = false;
               }
               break;
            case "symbol":
            case "trigger":
               string name = reader.GetAttribute( "name" );
               if( !string.IsNullOrEmpty( name ) ) {
                  // Lowercasing here matches the lowercased state and unit names used elsewhere,
                  // so symbol matching ignores case in the XML.
                  symsStorage.Add( name.ToLower() );
                  if( ids != null ) {
                     ids.Add( new LogicalUnit.State.Errors() );
                  }
               }
               break;
            default:
               isSuccess = false;
               break;
            }
         }
         // ParseErrors returns while sitting on </errors>, so that tag also reaches this switch
         // and is accepted here rather than counted as unexpected.
         if( reader.NodeType == XmlNodeType.EndElement ) {
            switch( reader.Name ) {
            case "symbol":
            case "trigger":
            case "error_message":
            case "errors":
               break;
            case "required_symbols":
            case "provided_symbols":
            case "on_change_symbols":
            case "on_this_triggers":
            case "on_change_triggers":
               return isSuccess;
            default:
               isSuccess = false;
               break;
            }
         }
      }
      return isSuccess;
   }

   // The parsing of <errors> blocks in units
   static bool ParseErrors( XmlReader reader, LogicalUnit.State.Errors errors ) {
      bool isSuccess = true;
      // Reads until </errors> and leaves the reader on it; the caller's own end-tag switch sees
      // that tag in the same pass.
      while( reader.Read() ) {
         if( reader.NodeType == XmlNodeType.Element ) {
            switch( reader.Name ) {
            case "error_message":
               StringsHelper msgId;
               string actName;
               if( !ParseUnitMsgParams( reader, out msgId, out actName ) ) {
                  isSuccess = false;
               }
               errors.AddMessage( actName, msgId );
               break;
            default:
               isSuccess = false;
               break;
            }
         }
         if( reader.NodeType == XmlNodeType.EndElement ) {
            switch( reader.Name ) {
            case "error_message":
               break;
            case "errors":
               return isSuccess;
            default:
               isSuccess = false;
               break;
            }
         }
      }
      return isSuccess;
   }

   /// <summary>
   /// Reads an id attribute of the form "file_string" plus optional flags and activator attributes.
   /// For id "3_17" the result is StringsHelper.Create(3, 17, flags). On a missing id, a
   /// non-numeric part or a missing second part it returns false with strId built from (-1, -1,
   /// null) and activator left null.
   /// </summary>
   static bool ParseUnitMsgParams( XmlReader reader, out StringsHelper strId, out string activator ) {
      int fileNum = -1;
      int strNum = -1;
      activator = null;
      string id = reader.GetAttribute( "id" );
      if( string.IsNullOrEmpty( id ) ) {
         strId = StringsHelper.Create( -1, -1, null );
         return false;
      }
      string[] ids = id.Split( stringsIdDelim );
      if( !int.TryParse( ids[0], out fileNum ) ) {
         strId = StringsHelper.Create( -1, -1, null );
         return false;
      }
      // The length check comes before indexing, so an id with no underscore such as "12" fails
      // instead of throwing.
      if( ids.Length < 2 || !int.TryParse( ids[1], out strNum ) ) {
         strId = StringsHelper.Create( -1, -1, null );
         return false;
      }
      strId = StringsHelper.Create( fileNum, strNum, reader.GetAttribute( "flags" ) );
      activator = reader.GetAttribute( "activator" );
      return true;
   }

   // The parsing of <state> blocks in units
   static bool ParseUnitStateParams( XmlReader reader, LogicalUnit.State state, List<string> nextStates, string counterReq, 
      ref LogicalUnit.AutoChangeType autoChangeThis ) {

      bool isSuccess = true;
      // Lists collect names while their blocks are read; the state's array fields are built from
      // them only when the matching closing tag arrives.
      List<string> reqSyms = new List<string>( 2 );
      state.requiredSymbols = counterReq != null ? new[] { counterReq } : null;
      // The counter condition goes first in the required list. It is the only requirement until
      // </required_symbols> is read and the array is built.
      if( counterReq != null ) {
         reqSyms.Add( counterReq );
      }
      List<string> providedSyms = new List<string>( 1 );
      state.providedSymbols = null;
      List<string> providedActs = new List<string>( 1 );
      state.onThisTriggers = null;
      List<string> changeActs = new List<string>( 1 );
      state.onChangeTriggers = null;
      // "-1" means "no explicit next state"; ParseUnitState later turns it into the following
      // state's index, or the state itself for the last one.
      string stateName = "-1";
      while( reader.Read() ) {

         if( reader.NodeType == XmlNodeType.Element ) {
            switch( reader.Name ) {
            case "required_symbols":
               // One Errors entry per symbol inside this block only; the counter condition placed
               // in reqSyms beforehand gets no entry, so reqErrors is indexed by the block's own
               // symbols.
               List<LogicalUnit.State.Errors> errIds = new List<LogicalUnit.State.Errors>(); 
               if( !ParseUnitSyms( reader, reqSyms, errIds ) ) {
                  isSuccess = false;
               }
               state.reqErrors = errIds.ToArray();
               break;
            case "provided_symbols":
               if( !ParseUnitSyms( reader, providedSyms, null ) ) {
                  isSuccess = false;
               }
               break;
            case "on_this_triggers":
               if( !ParseUnitSyms( reader, providedActs, null ) ) {
                  isSuccess = false;
               }
               break;
            case "on_change_triggers":
               if( !ParseUnitSyms( reader, changeActs, null ) ) {
                  isSuccess = false;
               }
               break;
            case "next_state":
               string name;
               name = reader.GetAttribute( "name" );
               if( !string.IsNullOrEmpty( name ) ) {
                  // Lowercased so it can be compared with lowercased state names when next states
                  // are resolved.
                  stateName = name.ToLower();
               }
               break;
            // Writes the caller's variable, not the state; ParseUnitState uses it to put this
            // state's index into the standalone or chained map. Only the exact text "false"
            // disables it, a missing enabled attribute means enabled, and a type other than
            // "chained" or "standalone" leaves the value as it was.
            case "auto_this_state":
               string enabledTAtr = reader.GetAttribute( "enabled" );
               if( string.IsNullOrEmpty( enabledTAtr ) ) {
                  enabledTAtr = "true";
               }
               if( enabledTAtr == "false" ) {
                  break;
               }
               string typeTAtr = reader.GetAttribute( "type" );
               if( !string.IsNullOrEmpty( typeTAtr ) ) {
                  if( typeTAtr == "chained" ) {
                     autoChangeThis = LogicalUnit.AutoChangeType.Chained;
                  }
                  if( typeTAtr == "standalone" ) {
                     autoChangeThis = LogicalUnit.AutoChangeType.Standalone;
                  }
               }
               break;
            // Same attribute rules as auto_this_state, but the result is stored on the state
            // itself; this can replace the Standalone value that a portal_next state type sets
            // first.
            case "auto_next_state":
               string enabledAtr = reader.GetAttribute( "enabled" );
               if( string.IsNullOrEmpty( enabledAtr ) ) {
                  enabledAtr = "true";
               }
               if( enabledAtr == "false" ) {
                  break;
               }
               string typeAtr = reader.GetAttribute( "type" );
               if( !string.IsNullOrEmpty( typeAtr ) ) {
                  if( typeAtr == "chained" ) {
                     state.autoChangeNext = LogicalUnit.AutoChangeType.Chained;
                  }
                  if( typeAtr == "standalone" ) {
                     state.autoChangeNext = LogicalUnit.AutoChangeType.Standalone;
                  }
               }
               break;
            case "context_message":
               string actName;
               // The message id goes straight into the state; the activator is read and dropped.
               if( !ParseUnitMsgParams( reader, out state.contextMsgId, out actName ) ) {
                  isSuccess = false;
               }
               break;
            case "errors":
               if( !ParseErrors( reader, state.errors ) ) {
                  isSuccess = false;
               }
               break;
            // An error_message directly under <state> goes to the state-wide errors, not to any
            // single required symbol.
            case "error_message":
               StringsHelper msgId;
               string activator;
               if( !ParseUnitMsgParams( reader, out msgId, out activator ) ) {
                  isSuccess = false;
               }
               state.errors.AddMessage( activator, msgId );
               break;
            case "comment":
               break;
            default:
               isSuccess = false;
               break;
            }
         }

         // The nested parsers return while positioned on the closing tag of the block they read,
         // so that tag is seen here in the same loop pass. This is where the lists for required,
         // provided, on-this and on-change symbols become arrays. Until such a closing tag is
         // read, the matching field keeps its initial value.
         if( reader.NodeType == XmlNodeType.EndElement ) {
            switch( reader.Name ) {
            case "required_symbols":
               state.requiredSymbols = new string[reqSyms.Count];
               for( int i = 0; i < reqSyms.Count; i++ ) {
                  state.requiredSymbols[i] = reqSyms[i];
               }
               break;            
            case "provided_symbols":
               state.providedSymbols = new string[providedSyms.Count];
               for( int i = 0; i < providedSyms.Count; i++ ) {
                  state.providedSymbols[i] = providedSyms[i];
               }
               break;
            case "on_this_triggers":
               state.onThisTriggers = new string[providedActs.Count];
               for( int i = 0; i < providedActs.Count; i++ ) {
                  state.onThisTriggers[i] = providedActs[i];
               }
               break;
            case "on_change_triggers":
               state.onChangeTriggers = new string[changeActs.Count];
               for( int i = 0; i < changeActs.Count; i++ ) {
                  state.onChangeTriggers[i] = changeActs[i];
               }
               break;
            case "next_state":
            case "comment":
            case "error_message":
            case "errors":            
            case "context_message":
            case "auto_next_state":
            case "auto_this_state":
               break;
            // The next-state entry is added only on success. This keeps nextStates in step with
            // the states the caller keeps, because the caller drops a state whose parse failed.
            case "state":
            case "unit":
               if( isSuccess ) {
                  nextStates.Add( stateName );
               }
               return isSuccess;
            default:
               isSuccess = false;
               break;
            }
         }
      }
      // Reached only if the input ends before </state>; the same success rule for adding the
      // next-state entry applies.
      if( isSuccess ) {
         nextStates.Add( stateName );
      }
      return isSuccess;
   }

   // The parsing of <unit> blocks
   static bool ParseUnitState( XmlReader reader, LogicalUnit unit, string intCounterName, Dictionary<LogicalUnit, int> staloneUnitChanges, 
      Dictionary<LogicalUnit, int> chainedUnitChanges ) {

      bool isSuccess = true;
      List<LogicalUnit.State> states = new List<LogicalUnit.State>( 3 );
      List<string> nextStates = new List<string>( 3 );
      // Set by reference from auto_this_state, and reset for each state.
      LogicalUnit.AutoChangeType autoChangeThis = LogicalUnit.AutoChangeType.Disabled;

      while( reader.Read() ) {

         if( reader.NodeType == XmlNodeType.Element ) {
            switch( reader.Name ) {
            case "state":
               // A fresh State per element. Resetting autoChangeThis here stops a previous state's
               // auto_this_state setting from carrying over.
               LogicalUnit.State state = new LogicalUnit.State();
               state.autoChangeNext = autoChangeThis = LogicalUnit.AutoChangeType.Disabled;

               string typeAtr = reader.GetAttribute( "type" );
               switch( typeAtr ) {
               case "regular":
                  state.stateType = LogicalUnit.StateType.Regular;
                  // Regular, inventory and portal states default to the enclosing scene; internal
                  // states get no scene hint.
                  state.stateSceneHint = curParsedGameScene;
                  break;
               case "inventory":
                  state.stateType = LogicalUnit.StateType.Inventory;
                  state.stateSceneHint = curParsedGameScene;
                  break;
               case "internal":
                  state.stateType = LogicalUnit.StateType.Internal;
                  state.stateSceneHint = null;
                  break;
               case "portal_next":
                  state.stateType = LogicalUnit.StateType.Portal;
                  // A portal_next state auto-advances by default, though an <auto_next_state>
                  // child can still change this.
                  state.autoChangeNext = LogicalUnit.AutoChangeType.Standalone;
                  state.stateSceneHint = curParsedGameScene;
                  break;
               case "portal_this":
                  state.stateType = LogicalUnit.StateType.Portal;
                  // Records the index this state will take once added. Dictionary.Add throws on a
                  // key already present, so a unit can have only one entry in this map, whether it
                  // comes from portal_this or from an auto_this_state setting.
                  staloneUnitChanges.Add( unit, states.Count );
                  state.stateSceneHint = curParsedGameScene;
                  break;
               case "portal":
               default:   // default is "portal"
                  state.stateType = LogicalUnit.StateType.Portal;
                  state.stateSceneHint = curParsedGameScene;
                  break;
               }

               string subscPrio = reader.GetAttribute( "priority_hint" );
               // Any case of "true" turns the flag on; anything else, including a missing
               // attribute, turns it off.
               if( !string.IsNullOrEmpty( subscPrio ) && subscPrio.ToLower() == "true" ) {
                  state.stateHintHighPrio = true;
               } else {
                  state.stateHintHighPrio = false;
               }

               // Only Regular states take the scene attribute as their hint; other types keep the
               // enclosing scene or null. A name that fails to parse still fails the whole unit.
               string strSceneHint = reader.GetAttribute( "scene" );
               if( !string.IsNullOrEmpty( strSceneHint ) ) {
                  HogScene sceneHint = HogScene.Parse( strSceneHint );
                  if( sceneHint == null ) {
                     isSuccess = false;
                  }
                  if( state.stateType == LogicalUnit.StateType.Regular ) {
                     state.stateSceneHint = sceneHint;
                  }
               }

               // Builds the counter condition. For example, a unit "lamp" with a counter attribute
               // and on_counter="2" gives "lamp_counter.2". The attribute is ignored when the unit
               // has no counter.
               string attrCounterVal = reader.GetAttribute( "on_counter" );
               string counterVal = null;
               if( !string.IsNullOrEmpty( attrCounterVal ) && !string.IsNullOrEmpty( intCounterName ) ) {
                  counterVal = intCounterName + "." + attrCounterVal;
               }

               string nameAttr = reader.GetAttribute( "name" );
               // Portal names must be "closed" or follow a fixed pattern. That is eight characters
               // with two-digit numbers at positions 0-1, 3-4 and 6-7, for example "01_02_03", or
               // the same sixteen characters long ending in "_closeup". The characters at
               // positions 2 and 5 are not checked.
               if( state.stateType == LogicalUnit.StateType.Portal ) {
                  if( nameAttr != null ) {
                     nameAttr = nameAttr.ToLower();
                  }
                  bool validNameFlag = true;
                  if( nameAttr == "closed" ) {
                     validNameFlag = true;
                  }
                  else if( !string.IsNullOrEmpty( nameAttr ) ) {
                     if( nameAttr.Length == 8 || nameAttr.Length == 16 ) {
                        int tmpVal;
                        string locNameVal = nameAttr.Substring( 0, 2 );
                        string nameVal = nameAttr.Substring( 3, 2 );
                        string nnnNameVal = nameAttr.Substring( 6, 2 );
                        if( !int.TryParse( locNameVal, out tmpVal ) || !int.TryParse( nameVal, out tmpVal ) || !int.TryParse( nnnNameVal, out tmpVal ) ) {
                           validNameFlag = false;
                        }
                        if( nameAttr.Length == 16 && nameAttr.Substring( 8, 8 ) != "_closeup" ) {
                           validNameFlag = false;
                        }
                     }
                     else {
                        validNameFlag = false;
                     }
                  }
                  else {
                     validNameFlag = false;
                  }
                  if( !validNameFlag ) {
                     isSuccess = false;
                     state.name = null;
                  } else {
                     state.name = nameAttr;
                  }
               } else {
                  // Non-portal names are optional, but purely numeric names are rejected. A
                  // numeric next_state or default_state value is read as an index, so a name like
                  // "5" could never be looked up by name.
                  if( string.IsNullOrEmpty( nameAttr ) ) {
                     state.name = null;
                  } else {
                     nameAttr = nameAttr.ToLower();
                     int tmpVal;
                     if( int.TryParse( nameAttr, out tmpVal ) ) {
                        isSuccess = false;
                        state.name = null;
                     } else {
                        state.name = nameAttr;
                     }
                  }
               }
               // A self-closing <state/> has no children to parse. It needs only the counter
               // condition, if there is one, plus a "-1" next entry that ParseUnitStateParams
               // would otherwise have added.
               if( reader.IsEmptyElement ) {
                  if( counterVal != null ) {
                     state.requiredSymbols = new string[] { counterVal };
                  }
                  states.Add( state );
                  nextStates.Add( "-1" );
               } else if( ParseUnitStateParams( reader, state, nextStates, counterVal, ref autoChangeThis ) ) {
                  states.Add( state );
                  // Portal types are skipped here: portal_this has already been recorded above,
                  // and portal_next uses autoChangeNext instead.
                  if( typeAtr != "portal_next" && typeAtr != "portal_this" ) {
                     if( autoChangeThis == LogicalUnit.AutoChangeType.Standalone ) {
                        staloneUnitChanges.Add( unit, states.Count - 1 );
                     }
                     if( autoChangeThis == LogicalUnit.AutoChangeType.Chained ) {
                        chainedUnitChanges.Add( unit, states.Count - 1 );
                     }
                  }
               } else { // there is a parsing error
                  // The failed state is dropped and no next-state entry was added for it, so
                  // states and nextStates stay the same length.
                  isSuccess = false;
                  reader.ReadToNextSibling( "state" );
               }
               break;
            default:
               isSuccess = false;
               break;
            }

         }
         if( reader.NodeType == XmlNodeType.EndElement ) {
            switch( reader.Name ) {
            case "state":
               break;
            // Freezes the states list and turns each next-state entry into an index. With three
            // states and no next_state elements, the entries are -1, -1, -1 and resolve to 0→1,
            // 1→2, 2→2, so the last state points to itself.
            case "unit":
               unit.states = new LogicalUnit.State[states.Count];
               for( int i = 0; i < states.Count; i++ ) {
                  unit.states[i] = states[i];
               }
               for( int i = 0; i < nextStates.Count; i++ ) {
                  int stateNum;
                  // Numeric text is taken as a state index; anything else is looked up as a
                  // lowercased state name.
                  if( int.TryParse( nextStates[i], out stateNum ) ) { //next is id
                     if( stateNum < 0 ) {
                        unit.states[i].nextStateNum = ( i < nextStates.Count - 1 ) ? i + 1 : i;
                     } else if( stateNum >= nextStates.Count ) {
                        unit.states[i].nextStateNum = nextStates.Count - 1;
                        isSuccess = false;
                     } else {
                        unit.states[i].nextStateNum = stateNum;
                     }
                  } else { // next is name
                     bool found = false;
                     for( int j = 0; j < unit.states.Length; j++ ) {
                        if( unit.states[j].name == nextStates[i] ) {
                           found = true;
                           unit.states[i].nextStateNum = j;
                           break;
                        }
                     }
                     // An unknown name falls back to the default successor and fails the unit.
                     if( !found ) {
                        unit.states[i].nextStateNum = ( i < nextStates.Count - 1 ) ? i + 1 : i;
                        isSuccess = false;
                     }
                  }
               }
               return isSuccess;
            default:
               isSuccess = false;
               break;
            }
         }
      }
      return isSuccess;
   }

   // counters processing, as components of units
   static bool GenerateCounterParams( LogicalUnit counter, string strDefaultState, string strCount ) {
      // A count of N makes N+1 internal states chained in order. For example, count "3" gives
      // states 0→1→2→3, with 3 pointing to itself, named "start" at 0 and "end" at 3. Negative or
      // non-numeric counts return false and leave counter.states unset.
      strCount = strCount.ToLower();
      int count;
      if( int.TryParse( strCount, out count ) ) {
         if( count < 0 ) {
            return false;
         } 
      } else {
         return false;
      }
      count++;
      counter.states = new LogicalUnit.State[count];

      for( int i = 0; i < counter.states.Length; i++ ) {
         LogicalUnit.State state = new LogicalUnit.State();
         state.name = null;
         state.requiredSymbols = null;
         state.providedSymbols = null;
         state.onThisTriggers = null;
         state.onChangeTriggers = null;
         state.stateType = LogicalUnit.StateType.Internal;
         state.autoChangeNext = LogicalUnit.AutoChangeType.Disabled;
         state.nextStateNum = ( i < counter.states.Length - 1 ) ? i + 1 : i;
         state.reqErrors = null;
         counter.states[i] = state;
      }
      counter.states[0].name = "start";
      counter.states[counter.states.Length - 1].name = "end";

      // The default state can be "end", "start" or an in-range index; null and out-of-range or
      // non-numeric values start at 0 without reporting failure.
      int startStateVal = 0;
      if( strDefaultState == "end" ) {
         startStateVal = counter.states.Length - 1;
      }
      else if( strDefaultState != null && strDefaultState != "start" ) {
         strDefaultState = strDefaultState.ToLower();
         if( !int.TryParse( strDefaultState, out startStateVal ) || startStateVal < 0 || startStateVal >= counter.states.Length ) {
            startStateVal = 0;
         }
      }
      counter.currentStateNum = startStateVal;
      return true;
   }

   /// <summary>
   /// Reads the children of &lt;units_collection&gt;: standalone counters, units and &lt;scene&gt;
   /// wrappers that set curParsedGameScene for the units inside them. Units and counters are added
   /// under their lowercased names.
   /// </summary>
   static bool ParseUnitsCollection( XmlReader reader, Dictionary<string, LogicalUnit> unitsPool, Dictionary<LogicalUnit, int> staloneUnitChanges,
      Dictionary<LogicalUnit, int> chainedUnitChanges ) {

      bool isSuccess = true;

      while( reader.Read() ) {

         if( reader.NodeType == XmlNodeType.Element ) {
            switch( reader.Name ) {
            case "counter":
               string counterName = reader.GetAttribute( "name" );
               if( string.IsNullOrEmpty( counterName ) ) {
                  isSuccess = false;
               } else {
                  counterName = counterName.ToLower();
                  string counterDefState = reader.GetAttribute( "default_state" );
                  string counterCountAtr = reader.GetAttribute( "count" );

                  LogicalUnit counter = new LogicalUnit( counterName );

                  if( !GenerateCounterParams( counter, counterDefState, counterCountAtr ) ) {
                     isSuccess = false;
                  }
                  // The counter is added even when its parameters failed. Dictionary.Add throws if
                  // a unit or counter with the same name is already in the pool.
                  unitsPool.Add( counter.name, counter );
               }

               break;
            case "unit":
               string unitName = reader.GetAttribute( "name" );
               if( string.IsNullOrEmpty( unitName ) ) {
                  isSuccess = false;
               } else {
                  unitName = unitName.ToLower();
                  string defStateVal = reader.GetAttribute( "default_state" );
                  string counterCountVal = reader.GetAttribute( "counter" );
                  string intCounterName = null;
                  // A counter attribute creates a hidden counter named "<unit>_counter" that
                  // starts at state 0. It is added before the unit, so on_counter conditions in
                  // the unit's states refer to a counter already in the pool.
                  if( !string.IsNullOrEmpty( counterCountVal ) ) {
                     intCounterName = unitName + "_counter";
                     LogicalUnit counter = new LogicalUnit( intCounterName );
                     if( !GenerateCounterParams( counter, null, counterCountVal ) ) {
                        isSuccess = false;
                     }
                     unitsPool.Add( counter.name, counter );
                  }
                  LogicalUnit unit = new LogicalUnit( unitName );
                  // The unit is added only if all its states parsed; otherwise it is left out of
                  // the pool, while its internal counter, if any, stays in it.
                  if( ParseUnitState( reader, unit, intCounterName, staloneUnitChanges, chainedUnitChanges ) ) {
                     if( string.IsNullOrEmpty( defStateVal ) ) {
                        unit.currentStateNum = 0;
                     } else {
                        defStateVal = defStateVal.ToLower();
                        int stateNum;
                        // default_state follows the same rule as next_state: numeric text is an
                        // index, other text is a lowercased state name. A bad value starts the
                        // unit at 0 and fails the load.
                        if( int.TryParse( defStateVal, out stateNum ) ) { //state is id
                           if( stateNum < 0 || stateNum >= unit.states.Length ) {
                              isSuccess = false;
                              unit.currentStateNum = 0;
                           } else {
                              unit.currentStateNum = stateNum;
                           } 
                        } else { // state is name
                           bool found = false;
                           for( int i = 0; i < unit.states.Length; i++ ) {
                              if( unit.states[i].name == defStateVal ) {
                                 found = true;
                                 unit.currentStateNum = i;
                                 break;
                              }
                           }
                           if( !found ) {
                              isSuccess = false;
                              unit.currentStateNum = 0;
                           }
                        }
                     }
                     // Marked local here; LoadChapter sets every unit global afterwards when asked
                     // to.
                     unit.isGlobal = false;
                     unitsPool.Add( unit.name, unit );
                  } else { // there is a parsing error
                     isSuccess = false;
                  }
                  break;
               }
               break;
            case "scene":
               if( !ParseSceneAttrs( reader, out curParsedGameScene ) ) {
                  isSuccess = false;
               }
               break;
            default:
               isSuccess = false;
               break;
            }
         }

         if( reader.NodeType == XmlNodeType.EndElement ) {
            switch( reader.Name ) {
            case "unit":
               break;
            // Clears the scene so units after this block do not pick up its hint.
            case "scene":
               curParsedGameScene = null;
               break;
            case "counter":
               break;
            case "units_collection":
               return isSuccess;
            default:
               isSuccess = false;
               break;
            }
         }
      }
      return isSuccess;
   }

   // Parsing of the file description
   static bool ParseChapterConfig( XmlReader reader, ChapterConfig chapterConfig, ref string interfaceBundleName, ref string inventoryBundleName, ref string onStartTrigger ) {
      bool isSuccess = true;
      // Collects preload scenes until </preload>, which turns them into the config's array;
      // without that closing tag preloadList is not assigned.
      List<HogScene> preloadScenes = new List<HogScene>( 10 );
      while( reader.Read() ) {
         if( reader.NodeType == XmlNodeType.Element ) {
            switch( reader.Name ) {
            case "startup_scene":
               if( !ParseSceneAttrs( reader, out chapterConfig.startupScene ) ) {
                  isSuccess = false;
               }
               break;
            case "loader_scene":
               if( !ParseSceneAttrs( reader, out chapterConfig.loaderScene ) ) {
                  isSuccess = false;
               }
               break;
            case "preload_scene":
               HogScene preloadSceneDesc;
               if( !ParseSceneAttrs( reader, out preloadSceneDesc ) ) {
                  isSuccess = false;
               } else {
                  preloadScenes.Add( preloadSceneDesc );
               }
               break;
            // Only a container; its scene children are handled as preload_scene elements.
            case "preload":
               break;
            case "interface_bundle":
               if( !ParseInterfaceBundleName( reader, ref interfaceBundleName ) ) {
                  isSuccess = false;
               }
               break;
            case "inventory_bundle":
               if( !ParseInventoryBundleName( reader, ref inventoryBundleName ) ) {
                  isSuccess = false;
               }
               break;
            case "onstart_trigger": 
               if( ! ParseOnStartTrigger( reader, ref onStartTrigger ) ) {
                  isSuccess = false;
               }
               break;
            default:
               isSuccess = false;
               break;
            }
         }
         // Self-closing elements produce no EndElement node, so only elements written with a
         // separate closing tag reach this switch.
         if( reader.NodeType == XmlNodeType.EndElement ) {
            switch( reader.Name ) {
            case "startup_scene":
            case "interface_bundle":
            case "inventory_bundle":
            case "loader_scene":
               break;
            case "preload":
               chapterConfig.preloadList = new HogScene[preloadScenes.Count];
               for( int i = 0; i < preloadScenes.Count; i++ ) {
                  chapterConfig.preloadList[i] = preloadScenes[i];
               }
               break;
            case "chapter_config":
               return isSuccess;
            default:
               isSuccess = false;
               break;
            }
         }
      }
      return isSuccess;
   }

   // xml configuration root parsing
   static bool ParseRoot( XmlReader reader, ChapterConfig chapterConfig, Dictionary<string, LogicalUnit> unitsPool, 
      ref string  ifaceBName, ref string invBName, ref string onStartTrigger, Dictionary<LogicalUnit, int> staloneUnitChanges, 
      Dictionary<LogicalUnit, int> chainedUnitChanges ) {

      bool isSuccess = true;
      // Runs to the end of input and does not stop at </root>. Each nested parser returns on its
      // own closing tag, so the sections may come in either order, and a failure in one does not
      // stop the others.
      while( reader.Read() ) {
         if( reader.NodeType == XmlNodeType.Element ) {
            switch( reader.Name ) {
            case "units_collection":
               if( ! ParseUnitsCollection( reader, unitsPool, staloneUnitChanges, chainedUnitChanges ) ) {
                  isSuccess = false;
               }
               break;
            case "chapter_config":
               if( ! ParseChapterConfig( reader,chapterConfig, ref ifaceBName, ref invBName, ref onStartTrigger ) ) {
                  isSuccess = false;
               }
               break;
            default:
               isSuccess = false;
               break;
            }   
         }
      }
      return isSuccess;
   }

   static bool LoadConfig( XmlReader reader, ChapterConfig chConfig, Dictionary<string, LogicalUnit> unitsContainer, 
      ref string ifaceBName, ref string invBName, ref string onStartTrigger, Dictionary<LogicalUnit, int> staloneUnitChanges, 
      Dictionary<LogicalUnit, int> chainedUnitChanges ) {

      // MoveToContent skips the declaration, comments and whitespace so the check sees the first
      // element.
      reader.MoveToContent();
      if( reader.Name != "root" ) {
         return false;
      }
      return ParseRoot( reader,  chConfig, unitsContainer, ref ifaceBName, ref invBName, ref onStartTrigger, staloneUnitChanges,
                  chainedUnitChanges );
   }

   /// <summary>
   /// Validates and parses one chapter document into the caller's collections and ref values, which
   /// keep their earlier contents wherever the XML does not set them. isGlobal marks every entry in
   /// units afterwards, including entries that were already there before this call.
   /// </summary>
   public static bool LoadChapter( string XmlData, string XsdData, ChapterConfig chConfig, Dictionary<string, LogicalUnit> units,
             Dictionary<LogicalUnit, int> standaloneUnitChanges, Dictionary<LogicalUnit, int> chainedUnitChanges, 
             ref string ifaceBName, ref string invBName, ref string onStartTrigger, bool isGlobal = false ) {

      // The schema is read from the XsdData string; a null namespace argument lets the set take
      // the target namespace from the schema itself.
      XmlSchemaSet schemaSet = new XmlSchemaSet();
      schemaSet.Add( null, XmlReader.Create( new StringReader( XsdData ) ) );
      XmlReaderSettings readerSettings = new XmlReaderSettings();
      readerSettings.ValidationType = ValidationType.Schema;
      readerSettings.Schemas = schemaSet;
      // Attaching a handler makes the validating reader report schema problems through it instead
      // of throwing, so the result comes only from the hand-written checks in the Parse methods.
      readerSettings.ValidationEventHandler += new ValidationEventHandler( XmlValidationCallBack );
      XmlReader configReader = XmlReader.Create( new StringReader( XmlData ), readerSettings );

      bool loadRes = LoadConfig( configReader, chConfig, units, ref ifaceBName, ref invBName, ref onStartTrigger, standaloneUnitChanges, chainedUnitChanges );

      // Applied to the whole dictionary after loading, whether or not loadRes is true.
      if( isGlobal ) {
         foreach( var elt in units ) {
            elt.Value.isGlobal = true;
         }
      }

      return loadRes;
   }

   /// <summary>
   /// Copies each inner list into an array; gaps left by sparse ids stay null.
   /// </summary>
   public static string[][] SetStrings( List<List<string>> list ) {
      string[][] strings = new string[list.Count][];
      for( int i = 0; i < strings.Length; i++ ) {
         strings[i] = list[i].ToArray();
      }
      return strings;
   }


   /// <summary>
   /// Turns the parsed sound lists into arrays, then fills gaps and remaps file names for the
   /// language given by langCode.
   /// </summary>
   public static SoundFileDesc[][] SetSounds( List<List<SoundFileDesc>> list, string langCode ) {
      SoundFileDesc[][] sounds = new SoundFileDesc[list.Count][];
      for( int i = 0; i < sounds.Length; i++ ) {
         sounds[i] = list[i].ToArray();
      }

      Dictionary<string, string> soundMap = HelperFuncs.GetSoundMap( langCode );
      for( int i = 0; i < sounds.Length; i++ ) {
         for( int j = 0; j < sounds[i].Length; j++ ) {
            // Gaps left by SetSoundFileDescListValue become empty-named Effect entries, so callers
            // can read every slot without null checks.
            if( sounds[i][j] == null ) {
               sounds[i][j] = SoundFileDesc.Create( string.Empty, SoundFileDesc.SndType.Effect );
            }
            // Lookup is exact, and ParseSoundsRoot has already lowercased the names; names not
            // found in the map are kept as they are.
            if( !string.IsNullOrEmpty( sounds[i][j].filename ) && soundMap.ContainsKey( sounds[i][j].filename ) ) {
               sounds[i][j].filename = soundMap[sounds[i][j].filename];
            }
         }
      }
      return sounds;
   }

   /// <summary>
   /// Grows the outer and inner lists as needed, padding with null, then sets the value. For
   /// example, with an empty list and ids 2 and 5, the outer list gets three inner lists, list[2]
   /// gets six nulls, and list[2][5] receives val. Negative ids are not padded for, so the indexer
   /// throws.
   /// </summary>
   static void SetStringsListValue( List<List<string>> list, int id0, int id1, string val ) {
      if( list.Count < id0 + 1 ) {
         int count = list.Count;
         for( int i = count; i < ( id0 + 1 ); i++ ) {
            list.Add( new List<string>() );
         }
      }
      if( list[id0].Count < id1 + 1 ) {
         int count = list[id0].Count;
         for( int i = count; i < ( id1 + 1 ); i++ ) {
            list[id0].Add( null );
         }
      }
      list[id0][id1] = val;
   }

   // Parsing the root element of strings file
   static bool ParseStringsRoot( XmlReader reader, List<List<string>> tmpMessages ) {
      // id0 and id1 hold the ids of the last <string> whose id parsed, and the next text node is
      // stored under them; a later string with the same ids overwrites the earlier one.
      bool isSuccess = true;
      int id0 = 0;
      int id1 = 0;
      while( reader.Read() ) {

         // Self-closing elements are skipped entirely, so a <string/> leaves its slot empty.
         if( reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement ) {
            switch( reader.Name ) {
            case "string":
               string id = reader.GetAttribute( "id" );
               if( string.IsNullOrEmpty( id ) ) {
                  isSuccess = false;
                  reader.ReadToNextSibling( "string" );
               } else {
                  string[] ids = id.Split( stringsIdDelim );
                  if( !int.TryParse( ids[0], out id0 ) ) {
                     isSuccess = false;
                     reader.ReadToNextSibling( "string" );
                  } else if( ids.Length < 2 || !int.TryParse( ids[1], out id1 ) ) {
                     isSuccess = false;
                     reader.ReadToNextSibling( "string" );
                  } else {
                     // Leaves the switch with id0 and id1 set; the element's text arrives as the
                     // next node and is stored by the Text branch below.
                     break;
                  }
               }
               break;
            default:
               isSuccess = false;
               break;
            }

         } else if( reader.NodeType == XmlNodeType.Text ) {
            SetStringsListValue( tmpMessages, id0, id1, reader.Value );
         } else if( reader.NodeType == XmlNodeType.EndElement) {
            switch( reader.Name ) {
            case "string":
            case "root":
               break;
            default:
               isSuccess = false;
               break;
            }
         }
      }
      return isSuccess;
   }

   // Parsing strings file
   public static bool LoadStrings( string XmlData, string XsdData, List<List<string>> tmpMessages ) {
      XmlSchemaSet schemaSet = new XmlSchemaSet();
      schemaSet.Add( null, XmlReader.Create( new StringReader( XsdData ) ) );
      XmlReaderSettings readerSettings = new XmlReaderSettings();
      readerSettings.ValidationType = ValidationType.Schema;
      readerSettings.Schemas = schemaSet;
      readerSettings.ValidationEventHandler += new ValidationEventHandler( XmlValidationCallBack );
      XmlReader configReader = XmlReader.Create( new StringReader( XmlData ), readerSettings );
      configReader.MoveToContent();
      if( configReader.Name != "root" ) {
         return false;
      }
      return ParseStringsRoot( configReader, tmpMessages );
   }

   /// <summary>
   /// Same growth rule as SetStringsListValue. Unfilled slots stay null until SetSounds replaces
   /// them.
   /// </summary>
   static void SetSoundFileDescListValue( List<List<SoundFileDesc>> list, int id0, int id1, string basename, SoundFileDesc.SndType cat ) {
      if( list.Count < id0 + 1 ) {
         int count = list.Count;
         for( int i = count; i < ( id0 + 1 ); i++ ) {
            list.Add( new List<SoundFileDesc>() );
         }
      }
      if( list[id0].Count < id1 + 1 ) {
         int count = list[id0].Count;
         for( int i = count; i < ( id1 + 1 ); i++ ) {
            list[id0].Add( null );
         }
      }
      list[id0][id1] = SoundFileDesc.Create( basename, cat );
   }



   // Parsing the root element of sounds file
   static bool ParseSoundsRoot( XmlReader reader, List<List<SoundFileDesc>> tmpSounds ) {
      bool isSuccess = true;
      int id0 = 0;
      int id1 = 0;
      // The category is worked out per <sound> and used for the text node that follows it; a
      // missing or unknown category means Effect.
      SoundFileDesc.SndType soundCat = SoundFileDesc.SndType.Effect;
      while( reader.Read() ) {

         if( reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement ) {
            switch( reader.Name ) {
            case "sound":
               string id = reader.GetAttribute( "id" );
               if( string.IsNullOrEmpty( id ) ) {
                  isSuccess = false;
                  reader.ReadToNextSibling( "sound" );
               } else {
                  string category = reader.GetAttribute( "category" );
                  if( !string.IsNullOrEmpty( category ) ) {
                     category = category.ToLower();
                     switch( category ) {
                     case "loop":
                        soundCat = SoundFileDesc.SndType.Loop;
                        break;
                     case "ambient":
                        soundCat = SoundFileDesc.SndType.Ambient;
                        break;
                     case "overlay":
                        soundCat = SoundFileDesc.SndType.Overlay;
                        break;
                     default:
                        soundCat = SoundFileDesc.SndType.Effect;
                        break;
                     }
                  } else {
                     soundCat = SoundFileDesc.SndType.Effect;
                  }
                  string[] ids = id.Split( stringsIdDelim );
                  if( !int.TryParse( ids[0], out id0 ) ) {
                     isSuccess = false;
                     reader.ReadToNextSibling( "sound" );
                  } else if( ids.Length < 2 || !int.TryParse( ids[1], out id1 ) ) {
                     isSuccess = false;
                     reader.ReadToNextSibling( "sound" );
                  } else {
                     break;
                  }
               }
               break;
            default:
               isSuccess = false;
               break;
            }

         } else if( reader.NodeType == XmlNodeType.Text ) {
            // File names are stored lowercased, which is the form the language sound map in
            // SetSounds is looked up with.
            SetSoundFileDescListValue( tmpSounds, id0, id1, reader.Value.ToLower(), soundCat );
         } else if( reader.NodeType == XmlNodeType.EndElement ) {
            switch( reader.Name ) {
            case "sound":
            case "root":
               break;
            default:
               isSuccess = false;
               break;
            }
         }
      }
      return isSuccess;
   }

   // Parsing sounds file
   public static bool LoadSounds( string XmlData, string XsdData, List<List<SoundFileDesc>> tmpSounds ) {
      XmlSchemaSet schemaSet = new XmlSchemaSet();
      schemaSet.Add( null, XmlReader.Create( new StringReader( XsdData ) ) );
      XmlReaderSettings readerSettings = new XmlReaderSettings();
      readerSettings.ValidationType = ValidationType.Schema;
      readerSettings.Schemas = schemaSet;
      readerSettings.ValidationEventHandler += new ValidationEventHandler( XmlValidationCallBack );
      XmlReader configReader = XmlReader.Create( new StringReader( XmlData ), readerSettings );
      configReader.MoveToContent();
      if( configReader.Name != "root" ) {
         return false;
      }
      return ParseSoundsRoot( configReader, tmpSounds );
   }

   /// <summary>
   /// Returns the application's fixed folder under the user's application-data directory, creating
   /// both if needed, or null if either cannot be created. Every load and write below treats null
   /// as no storage.
   /// </summary>
   public static DirectoryInfo PrepareSaveLocation() {
      // DoNotVerify returns the path even when the folder does not exist yet; the check below
      // handles that case.
      string appData = System.Environment.GetFolderPath( Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify );
      if( !Directory.Exists( appData ) ) {
         // created by default on windows, need this branch for other systems
         try {
            Directory.CreateDirectory( appData );
         } catch {
            return null;
         }
         if( !Directory.Exists( appData ) ) {
            return null;
         }
      }

      DirectoryInfo appDataDir = new DirectoryInfo( appData );
      // The name filter narrows the list; the exact comparison then picks the folder whose name
      // matches exactly.
      DirectoryInfo[] dirs = appDataDir.GetDirectories( "DraculaLegacy" );
      DirectoryInfo workDir = null;
       
      foreach( DirectoryInfo info in dirs ) {
         if( info.Name == "DraculaLegacy" ) {
            workDir = info;
            break;
         }
      }
      if( workDir == null ) {
         try {
            workDir = appDataDir.CreateSubdirectory( "DraculaLegacy" );
         } catch {
            return null;
         }
      }
      return workDir;
   }

   /// <summary>
   /// Always returns usable settings. With no storage, defaults are returned without being written.
   /// With no file, or a file that does not deserialize, defaults are written and returned. A short
   /// read or any exception also gives defaults, without writing.
   /// </summary>
   public static ConfigParams LoadConfigParams() {
      DirectoryInfo saveLocation = PrepareSaveLocation();
      if( saveLocation == null ) {
         return ConfigParams.NewConfigParams();
      }

      FileInfo[] files = saveLocation.GetFiles( "params.conf" );
      if( files == null || files.Length < 1 ) {
         ConfigParams newParams = ConfigParams.NewConfigParams();
         WriteConfigParams( newParams );
         return newParams;
      }

      FileStream saveFileStream = null;
      try {
         saveFileStream = files[0].OpenRead();
         byte[] bytes = new byte[files[0].Length];
         // A single Read call must return the whole file; anything shorter is treated as
         // unreadable.
         if( saveFileStream.Read( bytes, 0, bytes.Length ) != bytes.Length ) {
            return ConfigParams.NewConfigParams();
         }
         string str = System.Text.Encoding.UTF8.GetString( bytes );
         // Closed and cleared before WriteConfigParams may recreate the same file, so the handle
         // is not still open, and so finally does not close it twice.
         saveFileStream.Close();
         saveFileStream = null;
         ConfigParams newConfigParams;
         if( !DataSerializer.Deserialize<ConfigParams>( out newConfigParams, str ) ) {
            newConfigParams = ConfigParams.NewConfigParams();
            WriteConfigParams( newConfigParams );
         }
         return newConfigParams;
      } catch( Exception ) {
         return ConfigParams.NewConfigParams();
      } finally {
         if( saveFileStream != null ) {
            saveFileStream.Close();
         }
      }

   }


   /// <summary>
   /// Returns the save for the given profile and slot, or null when storage, the file, the read or
   /// deserialization fails. Slot 1 holds the newest save, because WriteSave rotates older ones
   /// upward.
   /// </summary>
   public static SaveGame LoadSave( KeyValuePair<string, Guid> profile, int slot ) {
      string salt = "{0:X}_";
      // A string argument has no IFormattable formatting, so the X specifier is ignored and the
      // result is the GUID's default hyphenated text followed by "_".
      string hashedProfile = string.Format( salt, profile.Value.ToString() );

      DirectoryInfo saveLocation = PrepareSaveLocation();
      if( saveLocation == null ) {
         return null;
      }
      // Matches files whose names end with "<guid>_<slot>"; for slot 1 the pattern is "*<guid>_1",
      // which a name ending "_11" does not match. The first match is used.
      FileInfo[] files = saveLocation.GetFiles( "*" + hashedProfile + slot.ToString() );
      if( files == null || files.Length < 1 ) {
         return null;
      }
      FileStream saveFileStream = null;
      try {
         saveFileStream = files[0].OpenRead();
         byte[] bytes = new byte[files[0].Length];
         if( saveFileStream.Read( bytes, 0, bytes.Length ) != bytes.Length ) {
            return null;
         }
         string str = System.Text.Encoding.UTF8.GetString( bytes );
         SaveGame save;
         if( !DataSerializer.Deserialize<SaveGame>( out save, str ) ) {
            return null;
         }
         return save;
      } catch( Exception ) {
         return null;
      } finally {
         if( saveFileStream != null ) {
            saveFileStream.Close();
         }
      }
   }

   /// <summary>
   /// Serializes first, so a failed serialization leaves the existing file untouched. The file is
   /// then created or truncated and written as UTF-8; any exception returns false, and finally
   /// flushes and closes whatever was opened.
   /// </summary>
   public static bool WriteConfigParams( ConfigParams config ) {
      System.Text.StringBuilder str = new System.Text.StringBuilder();
      if( !DataSerializer.Serialize( config, str ) ) {
         return false;
      }
      DirectoryInfo saveLocation = PrepareSaveLocation();
      if( saveLocation == null ) {
         return false;
      }
      FileInfo newSaveFile = new System.IO.FileInfo( Path.Combine( saveLocation.FullName, "params.conf" ) );
      FileStream fs = null;
      try {
         fs = newSaveFile.Create();
         byte[] b = System.Text.Encoding.UTF8.GetBytes( str.ToString() );
         fs.Write( b, 0, b.Length );
      } catch {
         return false;
      } finally {
         if( fs != null ) {
            fs.Flush();
            fs.Close();
         }
      }
      return true;
   }

   /// <summary>
   /// Serialization happens before any file is touched, so a failure there keeps all existing
   /// saves. Older saves are shifted up one slot, and the new save is written as slot 1, named
   /// "&lt;guid&gt;_1".
   /// </summary>
   public static bool WriteSave( KeyValuePair<string, Guid> profile, SaveGame save, int saveBakCount ) {
      string salt = "{0:X}_";
      string hashedProfile = string.Format( salt, profile.Value.ToString() );

      System.Text.StringBuilder str = new System.Text.StringBuilder();
      if( !DataSerializer.Serialize( save, str ) ) {
         return false;
      }

      DirectoryInfo saveLocation = PrepareSaveLocation();
      if( saveLocation == null ) {
         return false;
      }
      // RotateSave itself always returns true; exceptions from deleting or moving files are not
      // caught here and reach the caller.
      if( !RotateSave( hashedProfile, saveLocation, saveBakCount ) ) {
         return false;
      }
      FileInfo newSaveFile = new System.IO.FileInfo( Path.Combine( saveLocation.FullName, hashedProfile + "1" ) );
      FileStream fs = null;
      try {
         fs = newSaveFile.Create();
         byte[] b = System.Text.Encoding.UTF8.GetBytes( str.ToString() );
         fs.Write( b, 0, b.Length );
      } catch {
         return false;
      } finally {
         if( fs != null ) {
            fs.Flush();
            fs.Close();
         }
      }
      return true;

   }


   /// <summary>
   /// Keeps at most saveBakCount numbered saves. With saveBakCount 3, slot 3 is deleted, slot 2
   /// moves to 3 and slot 1 moves to 2, leaving slot 1 free for the new write. With saveBakCount 1,
   /// only slot 1 is deleted and nothing moves.
   /// </summary>
   static bool RotateSave( string hashedProfile, DirectoryInfo dir, int saveBakCount ) {
      // The oldest slot is deleted first, because MoveTo throws when the target file exists and
      // slot saveBakCount-1 is about to move into it.
      FileInfo[] files = dir.GetFiles( "*" + hashedProfile + saveBakCount.ToString() );
      if( files != null && files.Length > 0 ) {
         files[0].Delete();
      }
      // Moves run from the highest slot down, so each target has already been moved away or
      // deleted before the next file moves into it.
      for( int i = saveBakCount - 1; i > 0; i-- ) {
         files = dir.GetFiles( "*" + hashedProfile + i.ToString() );
         // A slot is moved only when exactly one file matches its pattern; zero or several matches
         // leave that slot as it is.
         if( files != null && files.Length == 1 ) {
            files[0].MoveTo( Path.Combine( dir.FullName, hashedProfile + ( i + 1 ).ToString() ) );
         }
      }
      return true;
   }

   /// <summary>
   /// Registered by all three loaders. Because a handler is present, schema problems come here
   /// instead of being thrown, and with an empty body they change neither the parse nor its result.
   /// </summary>
   static void XmlValidationCallBack( object sender, ValidationEventArgs e ) {
   }
}
