/*
 * Turns a tag script into an ordered list of ScriptData steps. ScriptConvert_NewFormat splits
 * script at each '<' and takes the text before the first '>' of each piece as a tag. A long
 * if-else chain then matches that tag by substring and appends one data object for each recognised
 * tag to ScriptDatas. Three flags put the loop into option-collecting modes between a select start
 * tag and its end tag; in those modes every tag is read as an option rather than dispatched. The
 * speaker name carries across tags, so each text tag takes whatever name tag came last, and tags
 * that match nothing are dropped.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

namespace Alleren.Adventure
{

	/// <summary>
	/// アドベンチャーゲームのデータ.
	/// </summary>
	public class AdventureData
	{
		/// <summary>
		/// When true, every extracted tag is logged before it is matched.
		/// </summary>
		private bool IS_DEBUG = false;
		/// <summary>
		/// Raw script text; ScriptConvert_NewFormat reads it and does not change it.
		/// </summary>
		public string script = null;
		/// <summary>
		/// Output of ScriptConvert_NewFormat, in script order, rebuilt from empty on every call.
		/// </summary>
		public List<ScriptData> ScriptDatas = null;
		public Dictionary<string,string> SelectDatas = null;

		/// <summary>
		/// Parsing again drops the earlier result, but the sequence numbers of new steps keep
		/// counting on from earlier calls, because ScriptData's counter is static.
		/// </summary>
		public void ScriptConvert_NewFormat()
		{
			// Created before the empty check, so an empty or null script leaves an empty list
			// rather than null.
			ScriptDatas = new List<ScriptData> ();
			if(script == string.Empty || script == null)
			{
				Debug.Log ("script is null or empty...");
				return;
			}

			//タグ毎に分割して解析を行う
			string replaceScript = script.Replace ("//", "\n");
			// Both "//" and a single backslash become newlines, so either sequence in the script
			// turns into a line break in the text carried by later tags.
			replaceScript = replaceScript.Replace ("\\", "\n");
			// Element 0 is the text before the first '<'; it has no '>', so tag_only stays empty
			// and matches nothing. Anything after a '>' up to the next '<' is discarded, so all
			// content must sit inside a tag. E.g. "<bg:room><text:Hi>" splits into "", "bg:room>"
			// and "text:Hi>".
			string[] lines = replaceScript.Split ('<');
			int maxLineNum = lines.Length;
			// index holds each IndexOf result in turn; index2 is the position of '>' in the
			// current piece, which the text: and name: branches reuse.
			int index = -1;
			int index2 = -1;
			// Current speaker: set by name:, cleared by name_close, and attached to each later
			// TextData.
			string name = string.Empty;
			string text = string.Empty;
			// At most one of these flags is true, because start tags are only matched while none
			// is set; each flag pairs with the object declared below it.
			bool is_select = false;
			bool is_love_select = false;
			bool is_final_chapter_select = false;
			// Objects under construction while their mode is on; each is added to ScriptDatas only
			// at its end tag, after any steps emitted for its options.
			SelectData select_data = null;
			LoveSelectData love_select_data = null;
			FinalChapterLoveSelectData final_chapter_love_select_data = null;
			string tag_only = string.Empty;
			for (int i = 0; i < maxLineNum; i++)
			{
				index2 = lines [i].IndexOf(">");
				if(index2 != -1)
				{
					tag_only = lines [i].Substring (0, index2);
				}
				if(IS_DEBUG) Debug.Log (tag_only);
				// Ordinary choice mode: each tag is either the end marker or an option of the form
				// "spec:label,key:text".
				if (is_select == true) {
					index = tag_only.IndexOf ("select_end");
					if (index != -1) {
						is_select = false;
						ScriptDatas.Add (select_data);
						select_data = null;
					} else {
						// The first comma separates the jump part from the text part; any later
						// commas stay inside selects[1].
						int range = tag_only.IndexOf (",");
						string[] selects = new string[2];
						selects [0] = tag_only.Substring (0, range);
						selects [1] = tag_only.Substring (range+1);
						string[] jump = selects [0].Split (':');
						// spec must be an integer; int.Parse throws otherwise, and nothing in this
						// method catches it.
						int spec = int.Parse (jump [0]);
						string jumplabel = jump[1];
						// Only the piece after the first ':' becomes the option text, so text
						// containing a further ':' is cut there. E.g. "2:lblA,t:Yes" gives spec 2,
						// label "lblA" and text "Yes".
						string[] select_str = selects[1].Split(':');
						// An option whose text part has no ':' is not added to select_data.
						if (selects [1].IndexOf (":") == -1) {
							selects[1] = "ここタグミスしてる";
						} else {
							select_data.AddSelect (spec, jumplabel, select_str[1]);
						}
						// Every option line also emits a PushUserSelectData carrying spec, whether
						// or not the option was added, so these steps come before their SelectData
						// in the list. E.g. options with spec 2 and 0 give
						// PushUserSelectData("2"), PushUserSelectData("0"), then the SelectData at
						// select_end.
						ScriptDatas.Add (new PushUserSelectData (spec.ToString ()));
					}
				} else if(is_love_select == true) {
					// The end marker is checked first; any other tag in this mode is taken as an
					// option.
					index = tag_only.IndexOf ("love_select_end");
					if (index != -1) {
						is_love_select = false;
						ScriptDatas.Add (love_select_data);
						love_select_data = null;
					} else {
						// Only the segment before the first comma is used, as "spec:label"; love
						// options carry no text.
						string[] selects = tag_only.Split(',');
						string[] selects2 = selects[0].Split(':');
						int spec = int.Parse(selects2[0]);
						string jumplabel = selects2[1];
						love_select_data.AddSelect (spec, jumplabel);
					}
				}else if(is_final_chapter_select == true) {
					// Final-chapter options use the same "spec:label" form as love options.
					index = tag_only.IndexOf ("route_love_select_end");
					if (index != -1) {
						is_final_chapter_select = false;
						ScriptDatas.Add (final_chapter_love_select_data);
						final_chapter_love_select_data = null;
					} else {
						string[] selects = tag_only.Split(',');
						string[] selects2 = selects[0].Split(':');
						int spec = int.Parse(selects2[0]);
						string jumplabel = selects2[1];
						final_chapter_love_select_data.AddSelect (spec, jumplabel);
					}
				} else {
					// Ordinary dispatch: the first matching substring wins. A tag whose name
					// contains another tag's name must therefore be tested first, as go_label: is
					// before label: and emote_chara_in before chara_in:.
					index = tag_only.IndexOf ("text:");
					if (index != -1) {
						// index2 == 5 means the tag is exactly "text:", with '>' right after the
						// colon. Otherwise the first five characters are dropped, which assumes
						// the tag starts with "text:"; e.g. "text:Hello" gives "Hello".
						if (index2 == 5) {
							text = string.Empty;
						} else {
							text = tag_only.Remove (0, 5);
						}
						// The TextData takes the name currently held, so a speaker stays until
						// another name: or name_close.
						ScriptDatas.Add (new TextData (name, text));
					} else {
						index = tag_only.IndexOf ("name:");
						if (index != -1) {
							// The same length rule as for text:, since "name:" is also five
							// characters.
							if (index2 == 5) {
								name = string.Empty;
							} else {
								name = tag_only.Remove (0, 5);
							}
						} else {
							index = tag_only.IndexOf ("name_close");
							if (index != -1) {
								name = string.Empty;
							}
							else {
								index = tag_only.IndexOf ("text_close");
								if(index != -1) {
									// Emits a TextData with empty name and text; the held name is
									// not cleared here.
									ScriptDatas.Add (new TextData (string.Empty, string.Empty));
								} else {
									index = tag_only.IndexOf ("bg:");
									if (index != -1) {
										// The file name is the segment between the first and
										// second ':'.
										string[] ary = tag_only.Split(':');
										ScriptDatas.Add (new BgData (ary [1], BgData.AnimType.fade_in_out));
									} else {
										index = tag_only.IndexOf("bgm:");
										if(index != -1) {
											// Tags are "bgm:title" with optional comma segments
											// that are ignored; bgm always plays looped.
											string[] ary = tag_only.Split(',');
											var title = ary[0].Split(':')[1];
											ScriptDatas.Add(new AudioData(title, AudioData.AudioType.bgm, AudioData.AudioState.play, true));
										} else {
											// bgm_pause, bgm_restart and bgm_stop take no file
											// name.
											index = tag_only.IndexOf("bgm_pause");
											if(index != -1) {
												ScriptDatas.Add(new AudioData(string.Empty, AudioData.AudioType.bgm, AudioData.AudioState.pause, false));
											} else {
												index = tag_only.IndexOf("bgm_restart");
												if(index != -1) {
													ScriptDatas.Add(new AudioData(string.Empty, AudioData.AudioType.bgm, AudioData.AudioState.restart, false));
												} else {
													index = tag_only.IndexOf("bgm_stop");
													if(index != -1) {
														ScriptDatas.Add(new AudioData(string.Empty, AudioData.AudioType.bgm, AudioData.AudioState.stop, false));
													} else {
														// Format "se:name[,loop:1][,time:n]"; loop is true
														// only for "1", and time stays -1 when absent. The tag
														// must start with "se:", as "se_pause:name" holds it too.
														index = tag_only.IndexOf("se:");
														if(index == 0) {
															string[] ary = tag_only.Split(',');
															string title = ary[0].Split(':')[1];
															bool loop = false;
															int time = -1;
															if(ary.Length > 1) {
																// Any value other than "1" in the second segment,
																// including "0", leaves loop false, and the key
																// before ':' is not checked. E.g.
																// "se:door,loop:1,time:3" gives title "door", loop
																// true, time 3.
																loop = ary[1].Split(':')[1] == "1" ? true : false;
																if(ary.Length > 2) {
																	time = int.Parse(ary[2].Split(':')[1]);
																}
															}
															ScriptDatas.Add(new AudioData(title,  AudioData.AudioType.se, AudioData.AudioState.play, loop, time));
														} else {
															index = tag_only.IndexOf("se_pause");
															if(index != -1) {
																// The name after ':' is optional; without it the
																// AudioData carries an empty file name. se_restart
																// and se_stop follow the same rule.
																index = tag_only.IndexOf(":");
																if(index == -1)
																{
																	ScriptDatas.Add(new AudioData(string.Empty,  AudioData.AudioType.se, AudioData.AudioState.pause, false));
																}
																else {
																	string[] ary = tag_only.Split(':');
																	string title = ary[1];
																	ScriptDatas.Add(new AudioData(title,  AudioData.AudioType.se, AudioData.AudioState.pause, false));
																}
															} else {
																index = tag_only.IndexOf("se_restart");
																if(index != -1) {
																	index = tag_only.IndexOf(":");
																	if(index == -1) {
																		ScriptDatas.Add(new AudioData(string.Empty,  AudioData.AudioType.se, AudioData.AudioState.restart, false));
																	}
																	else {
																		string[] ary = tag_only.Split(':');
																		string title = ary[1];
																		ScriptDatas.Add(new AudioData(title,  AudioData.AudioType.se, AudioData.AudioState.restart, false));
																	}
																} else {
																	index = tag_only.IndexOf("se_stop");
																	if(index != -1) {
																		index = tag_only.IndexOf(":");
																		if(index == -1) {
																			ScriptDatas.Add(new AudioData(string.Empty,  AudioData.AudioType.se, AudioData.AudioState.stop, false));
																		}
																		else {
																			string[] ary = tag_only.Split(':');
																			string title = ary[1];
																			ScriptDatas.Add(new AudioData(title,  AudioData.AudioType.se, AudioData.AudioState.stop, false));
																		}
																	} else {
																		// Only the first comma segment is read, and the
																		// voice never loops.
																		index = tag_only.IndexOf("voice_start:");
																		if(index != -1) {
																			string[] ary = tag_only.Split(',');
																			string title = ary[0].Split(':')[1];
																			ScriptDatas.Add(new AudioData(title, AudioData.AudioType.voice, AudioData.AudioState.play, false));
																		} else {
																			index = tag_only.IndexOf("emote_chara_in");
																			if(index != -1) {
																				// The tag is a comma list of "key:value" pieces read
																				// by position: 1 file, 2 to_x, 3 from_x, 4 anim
																				// type, 5 optional target; segment 0 is not read.
																				string[] ary = tag_only.Split(',');
																				string file_name = ary[1].Split(':')[1];
																				string to_x = ary[2].Split(':')[1];
																				// The constructor takes from_x before to_x, the
																				// reverse of the order in the tag.
																				string from_x = ary[3].Split(':')[1];
																				EmoteCharaData.AnimType anim_type = EmoteCharaData.AnimType.none;
																				// Any failure, including an unknown enum name or a
																				// missing fifth segment, is swallowed and leaves
																				// none.
																				try {
																					anim_type = (EmoteCharaData.AnimType)Enum.Parse (typeof(EmoteCharaData.AnimType), ary [4].Split (':') [1]);
																				} catch {
																				}
																				EmoteCharaData.TargetChara target_chara = EmoteCharaData.TargetChara.center;
																				// Without a sixth segment the target stays center.
																				if(ary.Length > 5) {
																					try {
																						target_chara = (EmoteCharaData.TargetChara)Enum.Parse(typeof(EmoteCharaData.TargetChara), ary[5].Split(':')[1]);
																					} catch {

																					}
																				}
																				ScriptDatas.Add (new EmoteCharaData (file_name, anim_type, target_chara, from_x, to_x));
																			}
																			else {
																				index = tag_only.IndexOf ("chara_in:");
																				if (index != -1) {
																					// The file comes from segment 0, and the optional
																					// "key:value" anim and target come from segments 1
																					// and 2; a tag without commas gets none and center.
																					string[] ary = tag_only.Split (',');
																					string file_name = ary [0].Split (':') [1];
																					CharaData.AnimType anim_type = CharaData.AnimType.none;
																					try {
																						anim_type = (CharaData.AnimType)Enum.Parse (typeof(CharaData.AnimType), ary [1].Split (':') [1]);
																					} catch {

																					}

																					CharaData.TargetChara target_chara = CharaData.TargetChara.center;
																					if (ary.Length > 2) {
																						try {
																							target_chara = (CharaData.TargetChara)Enum.Parse (typeof(CharaData.TargetChara), ary [2].Split (':') [1]);
																						} catch {

																						}
																					}

																					ScriptDatas.Add (new CharaData (file_name, anim_type, target_chara, false));
																				} else {
																					// chara_out takes no arguments: empty name, none,
																					// center and chara_out true, which CharaData.Execute
																					// turns into hiding the center slot.
																					index = tag_only.IndexOf ("chara_out");
																					if (index != -1) {
																						string file_name = string.Empty;
																						CharaData.AnimType anim_type = CharaData.AnimType.none;
																						CharaData.TargetChara target_chara = CharaData.TargetChara.center;
																						ScriptDatas.Add (new CharaData (file_name, anim_type, target_chara, true));
																					} else {
																						// Tested before love_select_start, which is tested
																						// before select_start, because each longer start tag
																						// contains the shorter one. The text after the first
																						// comma names the choice set.
																						index = tag_only.IndexOf ("route_love_select_start,");
																						if(index != -1) {
																							string[] ary = tag_only.Split(',');
																							string file_name = ary[1];
																							is_final_chapter_select = true;
																							final_chapter_love_select_data = new FinalChapterLoveSelectData(file_name);
																						}
																						else {
																							index = tag_only.IndexOf("love_select_start,");
																							if(index != -1) {
																								string[] ary = tag_only.Split(',');
																								string file_name = ary[1];
																								is_love_select = true;
																								love_select_data = new LoveSelectData(file_name);
																							} else {
																								index = tag_only.IndexOf ("select_start,");
																								if (index != -1) {
																									string[] ary = tag_only.Split (',');
																									string file_name = ary [1];
																									is_select = true;
																									select_data = new SelectData (file_name);
																								} else {
																									// Form "go_chapter:index" with an optional
																									// ",key:label"; without that segment the label is
																									// empty.
																									index = tag_only.IndexOf ("go_chapter:");
																									if (index != -1) {
																										string[] ary = tag_only.Split (',');
																										string chapter_index = ary [0].Split (':') [1];
																										string label_name = string.Empty;
																										if (ary.Length > 1) {
																											label_name = ary [1].Split (':') [1];
																										}
																										ScriptDatas.Add (new GoChapterData (chapter_index, label_name));
																									} else {

																										// Must precede label:, because "go_label:" contains
																										// it.
																										index = tag_only.IndexOf ("go_label:");
																										if (index != -1) {
																											string[] ary = tag_only.Split (':');
																											ScriptDatas.Add (new GoLabelData (ary [1]));
																										} else {
																											index = tag_only.IndexOf ("label:");
																											if (index != -1) {
																												string[] ary = tag_only.Split (':');
																												ScriptDatas.Add (new LabelData (ary [1]));
																											} else {
																												index = tag_only.IndexOf ("album:");
																												if(index != -1) {
																													string[] ary = tag_only.Split (':');
																													ScriptDatas.Add(new AlbumReleaseData(ary[1]));
																												} else {
																												index = tag_only.IndexOf("effect:");
																												if(index != -1) {
																													string[] ary = tag_only.Split(':');
																													ScriptDatas.Add(new EffectData(ary[1]));
																												}
																												else {
																													index = tag_only.IndexOf ("name_edit");
																													if (index != -1) {
																														ScriptDatas.Add (new NameEditData ());
																													} else {
																														// The label name follows the comma; epilogue_branch
																														// uses the same layout.
																														index = tag_only.IndexOf ("ex_flg_on,");
																														if (index != -1) {

																															string[] ary = tag_only.Split(',');
																															string label_name = ary[1];
																															ScriptDatas.Add (new ExScenarioFlgData (label_name));
																															Debug.Log ("エクストラシナリオを認識");
																														} else {
																															index = tag_only.IndexOf ("normal_end");
																															if (index != -1) {
																																ScriptDatas.Add (new NormalEndData ());
																																Debug.Log ("ノーマルエンドを認識");
																															}else {
																															index = tag_only.IndexOf ("epilogue_branch,");
																															if (index != -1) {
																																string[] ary = tag_only.Split(',');
																																string label_name = ary[1];
																																ScriptDatas.Add (new EpilogueScenarioData (label_name));
																																Debug.Log ("エピローグを認識");
																															}else {

																																// bg_black reuses BgData with an empty file name.
																																index = tag_only.IndexOf ("bg_black");
																																if (index != -1) {
																																	ScriptDatas.Add (new BgData (string.Empty, BgData.AnimType.fade_in_out));
																																} else {
																																	index = tag_only.IndexOf ("route_end");
																																	if (index != -1) {
																																		ScriptDatas.Add (new RouteEndData ());
																																	}
																																}
																															}
																														}
																													}}}
																												}
																											}
																										}
																									}
																								}
																							}
																						}
																					}
																				}
																			}
																		}
																	}
																}
															}
														}
													}
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}

			// Debug summary: the count of recognised tags, then one ToString line per step. Steps
			// without their own ToString print their type name.
			string steps = string.Empty;
			foreach (ScriptData s in ScriptDatas) {
				steps += s.ToString () + "\n";
			}
			Debug.Log (ScriptDatas.Count + "個のタグ認識一覧\n" + steps);

		}
	}

	/// <summary>
	/// One option: special_branch is the spec number from the tag, jump_label the label to jump to,
	/// and select_text the shown text, which is empty for love options.
	/// </summary>
	public class Select {
		public int special_branch;
		public string jump_label;
		public string select_text;

		public Select(int special_branch, string jump_label, string select_text) {
			this.special_branch = special_branch;
			this.jump_label = jump_label;
			this.select_text = select_text;
		}
	}

}
