/*
 * Checks the ScriptData list that ScriptConvert_NewFormat builds from a tag script: which tags
 * become steps, which only set state for later steps, and which are dropped. The tests cast steps
 * by index, so they also pin the order and count of the steps a script yields.
 */
using System.Linq;
using Alleren.Adventure;
using Xunit;

/// <summary>AdventureData.ScriptConvert_NewFormat: the tag rules the scenario player rests on.</summary>
public class ParserTests
{
	/// <summary>
	/// Sets only the script field, so each test sees just the steps that one string produces.
	/// </summary>
	static System.Collections.Generic.List<ScriptData> Parse(string script)
	{
		var data = new AdventureData { script = script };
		data.ScriptConvert_NewFormat();
		return data.ScriptDatas;
	}

	[Fact]
	public void NamesStickToLaterTextsAndSlashesBreakLines()
	{
		// Seven tags give four steps, because the name and name_close tags make no step of their
		// own and the unknown tag is dropped.
		var steps = Parse("<name:Ren>\n<text:Hi//there>\n<text:Again>\n<text_close>\n<name_close>\n<text:Bye>\n<unknown_tag>");
		Assert.Equal(4, steps.Count);
		var texts = steps.Cast<TextData>().ToList();
		// The double slash becomes a newline, and the earlier name tag carries into this text.
		Assert.Equal(("Ren", "Hi\nthere"), (texts[0].name, texts[0].text));
		Assert.Equal("Ren", texts[1].name);
		// text_close gives a TextData whose name and text are both empty.
		Assert.Equal((string.Empty, string.Empty), (texts[2].name, texts[2].text));
		// After name_close the name falls back to empty.
		Assert.Equal((string.Empty, "Bye"), (texts[3].name, texts[3].text));
	}

	[Fact]
	public void SelectBlockGivesOnePushPerOptionThenTheSelect()
	{
		// Each option reads as leading number, jump label, then the text after x:, and yields one
		// PushUserSelectData before the single SelectData.
		var steps = Parse("<select_start,drink><1:tea,x:Tea, please.><0:coffee,x:Coffee.><select_end><text:after>");
		Assert.IsType<PushUserSelectData>(steps[0]);
		Assert.Equal("0", ((PushUserSelectData)steps[1]).WantSelectData());
		var select = Assert.IsType<SelectData>(steps[2]);
		Assert.Equal("drink", select.SelectName);
		// Indexes are zero-based: 1 is coffee, the second option, and 0 reads tea's leading 1 as
		// its good-feeling value.
		Assert.Equal("coffee", select.GetLabel(1));
		Assert.Equal(1, select.GetGoodFeeling(0));
		Assert.Equal("[1] Tea, please.\n[2] Coffee.", select.GetTextData().text);
		Assert.IsType<TextData>(steps[3]);
	}

	[Fact]
	public void AffectionSelectsPickTheirBestAndNormalOptions()
	{
		// Each block becomes one step: GetGoodSelect picks the option with the larger leading
		// number, 20 over 0, and GetNormalSelect picks plain, the option led by 0.
		var steps = Parse("<route_love_select_start,end><0:normal><20:true_end><route_love_select_end>" +
			"<love_select_start,heart><10:special><0:plain><love_select_end>");
		var final = Assert.IsType<FinalChapterLoveSelectData>(steps[0]);
		Assert.Equal("end", final.FinalChapterLoveSelectName);
		Assert.Equal("true_end", final.GetGoodSelect().jump_label);
		Assert.Equal(20, final.GetGoodSelect().special_branch);
		var love = Assert.IsType<LoveSelectData>(steps[1]);
		Assert.Equal("heart", love.LoveSelectName);
		Assert.Equal("plain", love.GetNormalSelect().jump_label);
	}

	[Fact]
	public void SoundJumpAndEventTagsBecomeTheirSteps()
	{
		var steps = Parse("<bgm:audio/bgm/day.ogg><se:audio/se/door.ogg,loop:1,time:3><se_stop><voice_start:audio/voice/v1.ogg>" +
			"<go_chapter:2,label:jump><go_chapter:3><go_label:x><label:x><bg:room.jpg><bg_black><chara_in:ren.png,anim:pop,pos:left><chara_out>" +
			"<album:a1><effect:camera_fade><name_edit><ex_flg_on,201><epilogue_branch,202><normal_end><route_end><se_pause:se/door.ogg>");
		var bgm = (AudioData)steps[0];
		// The audio/ prefix is stripped from paths, and bgm loops even without a loop field.
		Assert.Equal(("bgm/day.ogg", AudioData.AudioType.bgm, AudioData.AudioState.play, true), (bgm.file_name, bgm.audio_type, bgm.audio_state, bgm.loop));
		var se = (AudioData)steps[1];
		Assert.Equal(("se/door.ogg", true, 3), (se.file_name, se.loop, se.time));
		Assert.Equal((string.Empty, AudioData.AudioState.stop), (((AudioData)steps[2]).file_name, ((AudioData)steps[2]).audio_state));
		Assert.Equal(AudioData.AudioType.voice, ((AudioData)steps[3]).audio_type);
		Assert.Equal(("2", "jump"), (((GoChapterData)steps[4]).chapter_index, ((GoChapterData)steps[4]).label_name));
		Assert.Equal(string.Empty, ((GoChapterData)steps[5]).label_name);
		Assert.IsType<GoLabelData>(steps[6]);
		Assert.Equal("x", ((LabelData)steps[7]).label_name);
		Assert.Equal("room.jpg", ((BgData)steps[8]).file_name);
		Assert.Equal(string.Empty, ((BgData)steps[9]).file_name);
		var chara = (CharaData)steps[10];
		// chara_in keeps its file in anim_name, and the anim field picks the AnimType.
		Assert.Equal(("ren.png", CharaData.AnimType.pop), (chara.anim_name, chara.anim_type));
		Assert.True(((CharaData)steps[11]).chara_out);
		Assert.Equal("a1", ((AlbumReleaseData)steps[12]).album_id);
		Assert.Equal("camera_fade", ((EffectData)steps[13]).effect_name);
		Assert.IsType<NameEditData>(steps[14]);
		Assert.Equal("201", ((ExScenarioFlgData)steps[15]).Exname);
		Assert.Equal("202", ((EpilogueScenarioData)steps[16]).EpiName);
		Assert.IsType<NormalEndData>(steps[17]);
		Assert.IsType<RouteEndData>(steps[18]);
		var pause = (AudioData)steps[19];
		// se_pause takes a path without the audio/ prefix and keeps it as given.
		Assert.Equal(("se/door.ogg", AudioData.AudioType.se, AudioData.AudioState.pause), (pause.file_name, pause.audio_type, pause.audio_state));
	}
}
