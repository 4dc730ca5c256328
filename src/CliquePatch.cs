/*
 * Adds Store, Group and Return buttons beside the inventory panel's stack-all button, and hooks
 * the item-selection handler so that an item moved from the player grid can be passed on to
 * another nearby container. Prefix runs before the game's own move and arms a flag; Postfix
 * consumes that flag afterwards and relocates the item through Escolher, Achar and Mover. Each
 * move is recorded in ultimoEnvio and plays the target container's open and close effects. Return
 * compares the inventory against a snapshot taken when a container session starts, and pulls the
 * shortfall back from nearby containers. Item groups and the skip list are stored as plain text in
 * plugin config entries and saved on every change.
 */
using HarmonyLib;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace RotaDoBau
{
    // Botões no painel de inventário.
    [HarmonyPatch(typeof(InventoryGui), "OnSelectedItem")]
    public static class CliquePatch
    {
        /// <summary>
        /// Reflection handle to the GUI's private current-container field; BauAberto returns null
        /// when it could not be resolved.
        /// </summary>
        static readonly FieldInfo CampoAberto = AccessTools.Field(typeof(InventoryGui), "m_currentContainer");
        /// <summary>
        /// Each button is created once and reused; Unity's overloaded == makes a destroyed button
        /// compare as null, so GarantirBotao builds it again.
        /// </summary>
        static Button botaoGuardar;
        static Button botaoGrupo;
        static Button botaoVoltar;
        /// <summary>
        /// Set by Prefix only when a container is open and the click qualifies; Postfix acts only
        /// while it is true and clears it straight away.
        /// </summary>
        static bool armado;
        /// <summary>
        /// Whether the open container already held an item with the same shared name before the
        /// game moved anything.
        /// </summary>
        static bool abertoJaTinha;
        /// <summary>
        /// Last GUI seen by GarantirBotao or Prefix; the button handlers take no arguments, so they
        /// read the open container through this.
        /// </summary>
        static InventoryGui guiAtual;
        /// <summary>
        /// Every successful move made by Mover, in order; Voltar replays it backwards when the
        /// snapshot comparison finds nothing to bring back.
        /// </summary>
        static List<Envio> ultimoEnvio = new List<Envio>();
        /// <summary>
        /// Instance ID of the container the current session belongs to, or 0 when none was open.
        /// </summary>
        static int sessaoBau = int.MinValue;
        /// <summary>
        /// IDs of containers this code marked as in use while their lid animation runs; Achar still
        /// accepts these despite IsInUse.
        /// </summary>
        static readonly HashSet<int> TampaNossa = new HashSet<int>();
        /// <summary>
        /// Time.time of the last effect played per container; TocarBau ignores repeats within 0.8
        /// s.
        /// </summary>
        static readonly Dictionary<int, float> UltimoSom = new Dictionary<int, float>();
        /// <summary>
        /// Stack totals per ChaveStack key at session start; null until MarcarSessao first runs
        /// with a player present.
        /// </summary>
        static Dictionary<string, int> sessaoItens;

        /// <summary>
        /// One transfer, holding enough data to find matching stacks again: shared name, quality,
        /// variant and world level, plus the amount.
        /// </summary>
        class Envio
        {
            public Container Bau;
            public string Nome;
            public int Quantidade;
            public int Qualidade;
            public int Nivel;
            public int Variante;
        }

        public static void GarantirBotao(InventoryGui gui)
        {
            // Stored before the null check, so the button handlers see this GUI even when no
            // buttons can be built.
            guiAtual = gui;
            if (gui == null || gui.m_stackAllButton == null) return;
            if (botaoGuardar == null)
                botaoGuardar = CriarBotao(gui, "RotaDoBauGuardar", "Store", 1, new Color(0.35f, 0.62f, 0.38f, 1f), () => GuardarTudo());
            if (botaoGrupo == null)
                botaoGrupo = CriarBotao(gui, "RotaDoBauGrupo", "Group", 2, new Color(0.75f, 0.62f, 0.25f, 1f), () => ClicarGrupo());
            if (botaoVoltar == null)
                botaoVoltar = CriarBotao(gui, "RotaDoBauVoltar", "Return", 3, new Color(0.72f, 0.32f, 0.24f, 1f), () => Voltar());
            // Starts a new session only if a different container is open than last time.
            MarcarSessao();
        }

        static Button CriarBotao(InventoryGui gui, string nome, string titulo, int linha, Color cor, UnityAction acao)
        {
            // Clones the vanilla button so the new one inherits its look and parent layout.
            Button b = UnityEngine.Object.Instantiate(gui.m_stackAllButton, gui.m_stackAllButton.transform.parent);
            b.name = nome;
            // A fresh event drops any listeners copied from the vanilla button, so a click runs
            // only the given action.
            b.onClick = new Button.ButtonClickedEvent();
            b.onClick.AddListener(acao);
            RectTransform vanilla = gui.m_stackAllButton.GetComponent<RectTransform>();
            RectTransform rt = b.GetComponent<RectTransform>();
            rt.anchorMin = vanilla.anchorMin;
            rt.anchorMax = vanilla.anchorMax;
            rt.pivot = vanilla.pivot;
            rt.sizeDelta = new Vector2(104f, 28f);
            // Buttons sit 180 px to the right of the vanilla one and 34 px apart: row 1 at (180,
            // 0), row 2 at (180, -34), row 3 at (180, -68).
            rt.anchoredPosition = vanilla.anchoredPosition + new Vector2(180f, -34f * (linha - 1));
            // Moved last among its siblings so it draws above them.
            b.transform.SetAsLastSibling();
            Image img = b.GetComponent<Image>();
            if (img != null) img.color = cor;
            TMP_Text txt = b.GetComponentInChildren<TMP_Text>();
            if (txt != null) txt.text = titulo;
            return b;
        }

        static bool Tecla(KeyCode tecla)
        {
            // Finds the legacy Input class by reflection and returns false when that module or its
            // GetKey method is absent.
            Type t = Type.GetType("UnityEngine.Input, UnityEngine.InputLegacyModule");
            if (t == null) return false;
            MethodInfo m = t.GetMethod("GetKey", new[] { typeof(KeyCode) });
            if (m == null) return false;
            return (bool)m.Invoke(null, new object[] { tecla });
        }

        static Container BauAberto(InventoryGui gui)
        {
            // Null when there is no GUI or the private field was not found.
            if (gui == null || CampoAberto == null) return null;
            return (Container)CampoAberto.GetValue(gui);
        }

        // Antes do vanilla mover o item, lembra se o baú já tinha cópia.
        static void Prefix(InventoryGui __instance, InventoryGrid grid, ItemDrop.ItemData item, InventoryGrid.Modifier mod)
        {
            // Cleared first, so a rejected click never leaves a stale arm from an earlier call for
            // Postfix.
            armado = false;
            guiAtual = __instance;
            if (!Plugin.Ligado.Value || item == null || item.m_shared == null) return;
            // Only plain Move clicks on unequipped items in the player's own grid are handled.
            if (mod != InventoryGrid.Modifier.Move || grid != __instance.m_playerGrid || item.m_equipped) return;
            if (!PodeMexer(item)) return;
            // Holding L shows the key used by the skip list and groups, which helps when editing
            // them.
            if (Tecla(KeyCode.L)) AvisarSempre("Item: " + Chave(item));

            Container bau = BauAberto(__instance);
            if (bau == null || bau.GetInventory() == null) return;
            armado = true;
            // Checked before the vanilla move, because afterwards the container may hold this very
            // item and the answer would change.
            abertoJaTinha = bau.GetInventory().ContainsItemByName(item.m_shared.m_name);
        }

        // Só complementa: coloca em outro baú o que ficou no inventário.
        static void Postfix(InventoryGui __instance, ItemDrop.ItemData item)
        {
            // Harmony runs this after the game's own move; without an armed Prefix nothing
            // happens.
            if (!armado || item == null || item.m_shared == null) return;
            armado = false;
            Player player = Player.m_localPlayer;
            if (player == null) return;

            Container aberto = BauAberto(__instance);
            Inventory playerInv = player.GetInventory();
            // Where the item ended up after the vanilla move decides what is left to do.
            bool noJogador = playerInv != null && playerInv.ContainsItem(item);
            bool noTemp = aberto != null && aberto.GetInventory() != null && aberto.GetInventory().ContainsItem(item);
            // The container already had this item and the stack left the player, so the game's own
            // move was enough.
            if (abertoJaTinha && !noJogador) return;

            Inventory origem;
            // The item went into an open container that lacked it; it is moved on from there, for
            // example wood dropped into a container without wood goes to the nearest container
            // that already has wood.
            if (!abertoJaTinha && noTemp) origem = aberto.GetInventory();
            else if (noJogador) origem = playerInv;
            else return;

            // Only an item stuck with the player falls back to any container with space;
            // pularAberto keeps the open container out of the search.
            Container destino = Escolher(player, aberto, item, noJogador, true);
            if (!Mover(origem, destino, item)) return;
            if (Plugin.Aviso.Value)
            {
                string msg = noJogador ? "Chest full, sent to another" : "Sent to another chest";
                player.Message(MessageHud.MessageType.Center, msg);
            }
        }

        // Agrupa as chaves do baú aberto; com Ctrl ou Shift muda a lista de itens pulados.
        static void ClicarGrupo()
        {
            // Groups act on the open container's distinct item keys, so a container must be open
            // and non-empty.
            Container aberto = BauAberto(guiAtual);
            if (aberto == null || aberto.GetInventory() == null) { AvisarSempre("Open a chest first"); return; }
            List<string> chaves = ChavesDoInventario(aberto.GetInventory());
            if (chaves.Count == 0) { AvisarSempre("Empty chest"); return; }
            // Ctrl is tested first, so Ctrl+Shift adds to the skip list.
            if (Tecla(KeyCode.LeftControl) || Tecla(KeyCode.RightControl))
            {
                MudarPular(chaves, true);
                AvisarSempre("These items stay out of Store");
            }
            else if (Tecla(KeyCode.LeftShift) || Tecla(KeyCode.RightShift))
            {
                MudarPular(chaves, false);
                AvisarSempre("These items can be stored again");
            }
            else
            {
                string grupo = JuntarGrupo(chaves);
                AvisarSempre("Group " + grupo);
            }
        }

        /// <summary>
        /// Store moves every movable inventory item to a matching nearby container; the open
        /// container counts as a candidate.
        /// </summary>
        static void GuardarTudo()
        {
            if (!Plugin.Ligado.Value) return;
            Player player = Player.m_localPlayer;
            if (player == null || player.GetInventory() == null) return;
            Container aberto = BauAberto(guiAtual);
            Inventory inv = player.GetInventory();

            int moveu = 0;
            // Taken before anything moves, so Return can compare against the inventory as it was
            // before Store.
            MarcarSessao();
            // Passa até 4 vezes, enquanto algum item ainda se move.
            for (int volta = 0; volta < 4; volta++)
            {
                // The pass list is a copy, because Mover changes the inventory while it is walked.
                bool algum = false;
                List<ItemDrop.ItemData> itens = new List<ItemDrop.ItemData>(inv.GetAllItems());
                for (int i = 0; i < itens.Count; i++)
                {
                    ItemDrop.ItemData item = itens[i];
                    // An earlier move in the same pass may already have taken or merged this
                    // stack.
                    if (!PodeMexer(item) || !inv.ContainsItem(item)) continue;
                    // Keys on the skip list stay with the player.
                    if (ListaContem(Plugin.Pular.Value, Chave(item))) continue;
                    // No fallback to any container: Store sends items only where the same item, a
                    // group or the same type already is.
                    Container destino = Escolher(player, aberto, item, false, false);
                    if (Mover(inv, destino, item)) { algum = true; moveu++; }
                }
                // Passes end early when one moves nothing, and stop after four at most.
                if (!algum) break;
            }
            if (moveu > 0 && Plugin.Aviso.Value)
                player.Message(MessageHud.MessageType.Center, "Items stored");
        }

        // Traz de volta o que saiu do inventário desde o início da sessão;
        // sem diferença, desfaz os últimos envios.
        static void Voltar()
        {
            // Return first brings back whatever totals dropped since the snapshot, and undoes
            // recorded sends only when that finds nothing.
            Player player = Player.m_localPlayer;
            if (player == null || player.GetInventory() == null) { AvisarSempre("Nothing to bring back"); return; }
            MarcarSessao();
            int puxou = PuxarDiferenca(player);
            if (puxou == 0)
            {
                // Newest sends are undone first.
                for (int i = ultimoEnvio.Count - 1; i >= 0; i--)
                {
                    if (Puxar(player, ultimoEnvio[i])) puxou++;
                }
            }
            // The record is cleared and the snapshot retaken, so a second press compares against
            // the restored inventory.
            ultimoEnvio = new List<Envio>();
            sessaoItens = Contar(player.GetInventory());
            AvisarSempre(puxou > 0 ? "Items brought back" : "Nothing to bring back");
        }

        static void MarcarSessao()
        {
            Player player = Player.m_localPlayer;
            if (player == null || player.GetInventory() == null) return;
            Container aberto = BauAberto(guiAtual);
            // 0 stands for no open container, so closing and reopening nothing keeps the same
            // session.
            int id = aberto != null ? aberto.GetInstanceID() : 0;
            // The snapshot is kept while the same container stays open.
            if (sessaoItens != null && id == sessaoBau) return;
            // Recomeça a sessão quando outro baú é aberto.
            sessaoBau = id;
            sessaoItens = Contar(player.GetInventory());
            ultimoEnvio = new List<Envio>();
        }

        static Dictionary<string, int> Contar(Inventory inv)
        {
            // Sums stack sizes per ChaveStack key, skipping equipped items; two stacks of 50 and
            // 30 with the same key give 80.
            Dictionary<string, int> r = new Dictionary<string, int>();
            if (inv == null) return r;
            List<ItemDrop.ItemData> itens = inv.GetAllItems();
            for (int i = 0; i < itens.Count; i++)
            {
                ItemDrop.ItemData item = itens[i];
                if (item == null || item.m_shared == null || item.m_equipped) continue;
                string k = ChaveStack(item);
                int atual = r.ContainsKey(k) ? r[k] : 0;
                r[k] = atual + item.m_stack;
            }
            return r;
        }

        static string ChaveStack(ItemDrop.ItemData item)
        {
            // Pipe-joined key of name, quality, variant and world level; PuxarChave splits it back
            // into these four parts.
            return item.m_shared.m_name + "|" + item.m_quality + "|" + item.m_variant + "|" + item.m_worldLevel;
        }

        static int PuxarDiferenca(Player player)
        {
            // Without a snapshot there is nothing to compare against.
            if (sessaoItens == null) return 0;
            Dictionary<string, int> atuais = Contar(player.GetInventory());
            int puxou = 0;
            // Only keys present at session start are checked; items gained since then are never
            // pulled.
            List<string> chaves = new List<string>(sessaoItens.Keys);
            for (int n = 0; n < chaves.Count; n++)
            {
                string k = chaves[n];
                int antes = sessaoItens[k];
                int atual = atuais.ContainsKey(k) ? atuais[k] : 0;
                // A snapshot of 80 with 20 now gives 60 to pull; equal or higher totals are
                // skipped.
                int dif = antes - atual;
                if (dif <= 0) continue;
                if (PuxarChave(player, k, dif)) puxou++;
            }
            // Counts keys that received anything, not items.
            return puxou;
        }

        static bool PuxarChave(Player player, string chave, int quantidade)
        {
            string[] p = chave.Split('|');
            if (p.Length < 4) return false;
            string nome = p[0];
            int qualidade = int.Parse(p[1]);
            int variante = int.Parse(p[2]);
            int nivel = int.Parse(p[3]);
            int falta = quantidade;
            // Rebuilt in the same format as ChaveStack so Quantidade can look up the same key.
            string marcador = nome + "|" + qualidade + "|" + variante + "|" + nivel;
            List<Container> baus = BausPerto(player);
            // Containers are tried in BausPerto order, so the open one comes first, until nothing
            // is missing.
            for (int i = 0; i < baus.Count && falta > 0; i++)
            {
                // Puxar returns only a bool, so arrivals are measured by counting before and
                // after; needing 60 and getting 40 from the first container leaves 20 for the
                // next.
                int antes = Quantidade(player.GetInventory(), marcador);
                Envio e = new Envio();
                e.Bau = baus[i];
                e.Nome = nome;
                e.Quantidade = falta;
                e.Qualidade = qualidade;
                e.Variante = variante;
                e.Nivel = nivel;
                Puxar(player, e);
                int depois = Quantidade(player.GetInventory(), marcador);
                int chegou = depois - antes;
                if (chegou > 0) falta -= chegou;
            }
            // True when at least part of the amount arrived.
            return falta < quantidade;
        }

        static int Quantidade(Inventory inv, string marca)
        {
            Dictionary<string, int> c = Contar(inv);
            return c.ContainsKey(marca) ? c[marca] : 0;
        }

        static List<Container> BausPerto(Player player)
        {
            List<Container> r = new List<Container>();
            Container aberto = BauAberto(guiAtual);
            // The open container is listed first, even if it is outside the radius.
            if (aberto != null) r.Add(aberto);
            float raio = Plugin.Distancia.Value;
            // The search radius is at least 30 even when the configured distance is smaller.
            if (raio < 30f) raio = 30f;
            List<Piece> peças = new List<Piece>();
            Piece.GetAllPiecesInRadius(player.transform.position, raio, peças);
            for (int i = 0; i < peças.Count; i++)
            {
                Piece p = peças[i];
                if (p == null) continue;
                Container c = p.GetComponent<Container>();
                if (c == null) c = p.GetComponentInParent<Container>();
                // Containers are found through their pieces, either on the piece itself or on a
                // parent, and each one is listed once.
                if (c == null || r.Contains(c)) continue;
                if (NomeInseguro(c.gameObject.name)) continue;
                r.Add(c);
            }
            return r;
        }

        static bool Puxar(Player player, Envio envio)
        {
            // Empty or non-positive requests do nothing.
            if (envio == null || envio.Bau == null || envio.Quantidade <= 0) return false;
            Inventory origem = envio.Bau.GetInventory();
            Inventory inv = player.GetInventory();
            if (origem == null || inv == null) return false;
            ZNetView znv = envio.Bau.GetComponent<ZNetView>();
            // Claims network ownership of the container before its inventory is changed from here.
            if (znv != null && znv.IsValid() && !znv.IsOwner()) znv.ClaimOwnership();
            int falta = envio.Quantidade;
            // A copy is walked, because RemoveItem changes the container's list.
            List<ItemDrop.ItemData> itens = new List<ItemDrop.ItemData>(origem.GetAllItems());
            for (int i = 0; i < itens.Count && falta > 0; i++)
            {
                ItemDrop.ItemData item = itens[i];
                if (item == null || item.m_shared == null || item.m_shared.m_name != envio.Nome) continue;
                if (item.m_quality != envio.Qualidade || item.m_variant != envio.Variante || item.m_worldLevel != envio.Nivel) continue;
                // Takes at most what is still missing; for 25 wanted from stacks of 20 and 10 it
                // takes 20, then 5.
                int pode = item.m_stack < falta ? item.m_stack : falta;
                ItemDrop.ItemData puxado = item.Clone();
                puxado.m_stack = pode;
                puxado.m_equipped = false;
                // The copy is added to the player first; if it does not fit, the loop stops and
                // reports whether anything moved before.
                if (!inv.AddItem(puxado)) return falta < envio.Quantidade;
                // Removed from the container only after the add succeeded.
                origem.RemoveItem(item, pode);
                falta -= pode;
            }
            return falta < envio.Quantidade;
        }

        // Tenta por ordem: mesmo item, mesmo grupo, mesmo tipo e, se permitido, qualquer baú com espaço.
        static Container Escolher(Player player, Container aberto, ItemDrop.ItemData item, bool aceitaQualquer, bool pularAberto)
        {
            // Each mode returns the nearest fitting container: 0 same item name, 1 same group or
            // affix (if Agrupar is on), 2 same item type (if MesmoTipo is on), 3 any container
            // with space.
            Container c = Achar(player, aberto, item, 0, pularAberto);
            if (c == null && Plugin.Agrupar.Value) c = Achar(player, aberto, item, 1, pularAberto);
            if (c == null && Plugin.MesmoTipo.Value) c = Achar(player, aberto, item, 2, pularAberto);
            if (c == null && aceitaQualquer) c = Achar(player, aberto, item, 3, pularAberto);
            return c;
        }

        static Container Achar(Player player, Container aberto, ItemDrop.ItemData item, int modo, bool pularAberto)
        {
            List<Piece> pieces = new List<Piece>();
            // Uses the configured distance directly, without the 30 minimum that BausPerto
            // applies.
            Piece.GetAllPiecesInRadius(player.transform.position, Plugin.Distancia.Value, pieces);
            Container melhor = null;
            float melhorDist = float.MaxValue;
            string nome = item.m_shared.m_name;
            string chave = Chave(item);
            for (int i = 0; i < pieces.Count; i++)
            {
                Piece p = pieces[i];
                if (p == null) continue;
                Container c = p.GetComponent<Container>();
                if (c == null) c = p.GetComponentInParent<Container>();
                if (c == null) continue;
                if (pularAberto && c == aberto) continue;
                // Containers used by someone else are skipped, except the open one and those only
                // marked busy by TocarBau.
                if (c != aberto && c.IsInUse() && !TampaNossa.Contains(c.GetInstanceID())) continue;
                if (NomeInseguro(c.gameObject.name)) continue;
                Inventory inv = c.GetInventory();
                // Every mode, including mode 3, needs room for at least part of the item.
                if (inv == null || !Cabe(inv, item)) continue;
                if (modo == 0 && !inv.ContainsItemByName(nome)) continue;
                if (modo == 1 && !CombinaGrupo(inv, chave)) continue;
                if (modo == 2 && !TemMesmoTipo(inv, item.m_shared.m_itemType)) continue;

                // The nearest candidate by straight-line distance wins.
                float d = Vector3.Distance(player.transform.position, c.transform.position);
                if (d < melhorDist) { melhorDist = d; melhor = c; }
            }
            return melhor;
        }

        // Toca a animação/efeito do baú apenas quando um item entra por esta mod.
        static bool Mover(Inventory origem, Container destino, ItemDrop.ItemData item)
        {
            // Moving into the inventory it came from is refused.
            if (origem == null || destino == null || destino.GetInventory() == null || destino.GetInventory() == origem) return false;
            ZNetView znv = destino.GetComponent<ZNetView>();
            if (znv != null && znv.IsValid() && !znv.IsOwner()) znv.ClaimOwnership();
            // Item details are saved before the move, because the stack may be emptied or merged
            // away.
            int stackOriginal = item.m_stack;
            string nome = item.m_shared.m_name;
            int qualidade = item.m_quality;
            int nivel = item.m_worldLevel;
            int variante = item.m_variant;
            destino.GetInventory().MoveItemToThis(origem, item);
            // A stack still in the source lost only part of itself: 50 with room for 30 leaves 20,
            // so 30 moved; a stack no longer there moved whole.
            int mudou = origem.ContainsItem(item) ? stackOriginal - item.m_stack : stackOriginal;
            if (mudou <= 0) return false;
            Envio envio = new Envio();
            envio.Bau = destino;
            envio.Nome = nome;
            envio.Quantidade = mudou;
            envio.Qualidade = qualidade;
            envio.Nivel = nivel;
            envio.Variante = variante;
            // Recorded so Voltar can undo it.
            ultimoEnvio.Add(envio);
            TocarBau(destino);
            return true;
        }

        static void TocarBau(Container bau)
        {
            if (bau == null) return;
            int id = bau.GetInstanceID();
            float agora = Time.time;
            // Repeated moves into one container within 0.8 s play no further effect.
            if (UltimoSom.ContainsKey(id) && agora - UltimoSom[id] < 0.8f) return;
            UltimoSom[id] = agora;
            bool jaAberto = bau == BauAberto(guiAtual);
            // The lid state is saved before opening so FecharDepois can restore it.
            bool abertoLigado = bau.m_open != null && bau.m_open.activeSelf;
            bool fechadoLigado = bau.m_closed != null && bau.m_closed.activeSelf;
            if (!jaAberto)
            {
                // A container not open in the GUI is marked in use and listed in TampaNossa, so
                // Achar keeps choosing it during the animation.
                bau.SetInUse(true);
                TampaNossa.Add(id);
                AbrirTampa(bau, true);
            }
            // Effects play 0.6 units above the container's origin.
            Vector3 posBau = bau.transform.position + Vector3.up * 0.6f;
            TocarEfeito(bau.m_openEffects, posBau, true);
            // Sem efeito específico, usa a mesma origem de som do baú vanilla.
            if (!TemEfeito(bau.m_openEffects)) TocarZsfx(bau);
            // The close step needs a MonoBehaviour to run the coroutine; without the plugin
            // instance the lid stays open.
            if (Plugin.Instancia != null) Plugin.Instancia.StartCoroutine(FecharDepois(bau, jaAberto, abertoLigado, fechadoLigado));
        }

        static void AbrirTampa(Container bau, bool abrir)
        {
            // Shows the open lid object and hides the closed one, or the reverse.
            if (bau.m_open != null) bau.m_open.SetActive(abrir);
            if (bau.m_closed != null) bau.m_closed.SetActive(!abrir);
        }

        static bool TemEfeito(EffectList lista)
        {
            return lista != null && lista.m_effectPrefabs != null && lista.m_effectPrefabs.Length > 0;
        }

        static void TocarEfeito(EffectList lista, Vector3 posBau, bool abrir)
        {
            Quaternion rot = Quaternion.identity;
            Player player = Player.m_localPlayer;
            Vector3 pos = posBau;
            // Player head height is the fallback spot used for the GUI effects and for the second
            // copy of a distant effect.
            if (player != null) pos = player.transform.position + Vector3.up * 1.2f;
            if (TemEfeito(lista))
            {
                lista.Create(posBau, rot, null, 1f, -1, default(ZDOID));
                // When the player is more than 4 units away, a second copy plays near the player
                // as well.
                if (player != null && Vector3.Distance(player.transform.position, posBau) > 4f)
                    lista.Create(pos, rot, null, 1f, -1, default(ZDOID));
                return;
            }
            InventoryGui gui = InventoryGui.instance;
            if (gui == null) return;
            // Containers with no effects of their own use the inventory panel's open or close
            // effects at the player.
            EffectList efeitoGui = abrir ? gui.m_openInventoryEffects : gui.m_closeInventoryEffects;
            if (TemEfeito(efeitoGui)) efeitoGui.Create(pos, rot, null, 1f, -1, default(ZDOID));
        }

        static void TocarZsfx(Container bau)
        {
            // Includes inactive children and plays the first two sounds found.
            ZSFX[] sons = bau.GetComponentsInChildren<ZSFX>(true);
            if (sons == null) return;
            for (int i = 0; i < sons.Length && i < 2; i++)
                if (sons[i] != null) sons[i].Play();
        }

        // Corrotina no Plugin (MonoBehaviour). Pode rodar mesmo com o painel fechado.
        static IEnumerator FecharDepois(Container bau, bool jaAberto, bool abertoLigado, bool fechadoLigado)
        {
            // Waits a little longer than the 0.8 s throttle, so the next effect on this container
            // can start once it has closed.
            yield return new WaitForSeconds(0.85f);
            // Unity's == makes a destroyed container null here.
            if (bau == null) yield break;
            TocarEfeito(bau.m_closeEffects, bau.transform.position + Vector3.up * 0.6f, false);
            TampaNossa.Remove(bau.GetInstanceID());
            // A container the player opened, before or during the delay, keeps its lid and in-use
            // state.
            if (jaAberto || bau == BauAberto(guiAtual)) yield break;
            bau.SetInUse(false);
            // Restores exactly the lid state saved before TocarBau opened it.
            if (bau.m_open != null) bau.m_open.SetActive(abertoLigado);
            if (bau.m_closed != null) bau.m_closed.SetActive(fechadoLigado);
        }

        static bool PodeMexer(ItemDrop.ItemData item)
        {
            if (item == null || item.m_shared == null || item.m_equipped) return false;
            // With SoEmpilhavel on, items with a max stack of 1 are never moved.
            if (Plugin.SoEmpilhavel.Value && item.m_shared.m_maxStackSize <= 1) return false;
            return true;
        }

        // Cabe se houver espaço numa pilha igual ou um espaço livre que o jogo aceite.
        static bool Cabe(Inventory inv, ItemDrop.ItemData item)
        {
            // Room in an existing stack of the same name and world level is enough on its own.
            if (inv.FindFreeStackSpace(item.m_shared.m_name, item.m_worldLevel) > 0) return true;
            return inv.GetEmptySlots() > 0 && inv.CanAddItem(item, 1);
        }

        // Procura no baú outro item do mesmo grupo ou com o mesmo prefixo/sufixo.
        static bool CombinaGrupo(Inventory inv, string chave)
        {
            // An empty key never matches, and entries with the same key are skipped, since
            // same-item matching is mode 0.
            if (chave.Length == 0) return false;
            List<ItemDrop.ItemData> itens = inv.GetAllItems();
            for (int i = 0; i < itens.Count; i++)
            {
                string b = Chave(itens[i]);
                if (b.Length == 0 || b == chave) continue;
                if (MesmoGrupo(chave, b) || MesmoAfixo(chave, b)) return true;
            }
            return false;
        }

        // Baú com item do mesmo tipo funciona como categoria: capacete, madeira, poção.
        static bool TemMesmoTipo(Inventory inv, ItemDrop.ItemData.ItemType tipo)
        {
            // None and Misc are too broad to act as a category, so they never match.
            if (tipo == ItemDrop.ItemData.ItemType.None || tipo == ItemDrop.ItemData.ItemType.Misc) return false;
            List<ItemDrop.ItemData> itens = inv.GetAllItems();
            for (int i = 0; i < itens.Count; i++)
                if (itens[i] != null && itens[i].m_shared != null && itens[i].m_shared.m_itemType == tipo) return true;
            return false;
        }

        static List<string> ChavesDoInventario(Inventory inv)
        {
            // Distinct non-empty keys in slot order.
            List<string> r = new List<string>();
            List<ItemDrop.ItemData> itens = inv.GetAllItems();
            for (int i = 0; i < itens.Count; i++)
            {
                string k = Chave(itens[i]);
                if (k.Length > 0 && !r.Contains(k)) r.Add(k);
            }
            return r;
        }

        // Junta as chaves ao maior grupo que já tenha alguma delas, unindo os
        // outros grupos achados; sem grupo achado, cria um novo.
        static string JuntarGrupo(List<string> chaves)
        {
            // Example: with group1=a,b and group2=c,d,e and keys b,c,f, both groups are found and
            // group2 is chosen as the larger.
            List<GrupoInfo> grupos = LerGrupos();
            List<GrupoInfo> achados = new List<GrupoInfo>();
            for (int i = 0; i < grupos.Count; i++)
                if (Intersecta(grupos[i].Itens, chaves)) achados.Add(grupos[i]);

            GrupoInfo escolhido;
            if (achados.Count == 0)
            {
                escolhido = new GrupoInfo();
                // A new group is named after the number of groups that exist, for example "group3"
                // when there are two, or the next number that no group has taken yet.
                int numero = grupos.Count + 1;
                while (grupos.Exists(outro => outro.Nome == "group" + numero)) numero++;
                escolhido.Nome = "group" + numero;
                escolhido.Itens = new List<string>();
                grupos.Add(escolhido);
            }
            else
            {
                // On equal sizes the first group found is kept, since only a strictly larger one
                // replaces it.
                escolhido = achados[0];
                for (int i = 1; i < achados.Count; i++)
                    if (achados[i].Itens.Count > escolhido.Itens.Count) escolhido = achados[i];
            }

            // In the example this gives c,d,e,b,f.
            for (int i = 0; i < chaves.Count; i++)
                if (!escolhido.Itens.Contains(chaves[i])) escolhido.Itens.Add(chaves[i]);

            for (int g = 0; g < achados.Count; g++)
            {
                if (achados[g] == escolhido) continue;
                // The other found groups are folded in (a is added) and then emptied.
                for (int i = 0; i < achados[g].Itens.Count; i++)
                {
                    string item = achados[g].Itens[i];
                    if (!escolhido.Itens.Contains(item)) escolhido.Itens.Add(item);
                }
                achados[g].Itens.Clear();
            }
            // Emptied groups are dropped before saving, so their names become free again.
            for (int i = grupos.Count - 1; i >= 0; i--)
                if (grupos[i].Itens.Count == 0) grupos.RemoveAt(i);

            SalvarGrupos(grupos);
            return escolhido.Nome;
        }

        static bool MesmoGrupo(string a, string b)
        {
            string ga = GrupoDaChave(a);
            string gb = GrupoDaChave(b);
            // Two keys outside any group never match each other.
            return ga.Length > 0 && ga == gb;
        }

        // Compara o prefixo e o sufixo mais longos das listas configuradas.
        static bool MesmoAfixo(string a, string b)
        {
            // Prefixes are compared first; a match on either list is enough, so bronzehelmet and
            // ironhelmet match through a configured helmet suffix.
            string p1 = Afixo(Plugin.Prefixos.Value, a, true);
            string p2 = Afixo(Plugin.Prefixos.Value, b, true);
            if (p1.Length > 0 && p1 == p2) return true;
            string s1 = Afixo(Plugin.Sufixos.Value, a, false);
            string s2 = Afixo(Plugin.Sufixos.Value, b, false);
            return s1.Length > 0 && s1 == s2;
        }

        static string GrupoDaChave(string chave)
        {
            // Returns the name of the first group listing the key, or an empty string.
            List<GrupoInfo> grupos = LerGrupos();
            for (int i = 0; i < grupos.Count; i++)
                if (grupos[i].Itens.Contains(chave)) return grupos[i].Nome;
            return "";
        }

        static string Afixo(string lista, string chave, bool prefixo)
        {
            List<string> marcas = Separar(lista);
            string melhor = "";
            for (int i = 0; i < marcas.Count; i++)
            {
                string m = marcas[i];
                // The longest matching entry wins; entries are lowercased by Separar and keys by
                // Chave.
                if ((prefixo ? chave.StartsWith(m) : chave.EndsWith(m)) && m.Length > melhor.Length)
                    melhor = m;
            }
            return melhor;
        }

        static List<GrupoInfo> LerGrupos()
        {
            List<GrupoInfo> r = new List<GrupoInfo>();
            // Text format is name=a,b;name2=c.
            if (Plugin.Grupos == null || string.IsNullOrEmpty(Plugin.Grupos.Value)) return r;
            string[] partes = Plugin.Grupos.Value.Split(';');
            for (int i = 0; i < partes.Length; i++)
            {
                string parte = partes[i].Trim();
                int igual = parte.IndexOf('=');
                // Parts without a name before an equals sign are skipped.
                if (igual <= 0) continue;
                GrupoInfo g = new GrupoInfo();
                g.Nome = parte.Substring(0, igual).Trim().ToLowerInvariant();
                g.Itens = Separar(parte.Substring(igual + 1));
                // Names are lowercased; groups with no items are left out.
                if (g.Nome.Length > 0 && g.Itens.Count > 0) r.Add(g);
            }
            return r;
        }

        static void SalvarGrupos(List<GrupoInfo> grupos)
        {
            // Writes the same name=a,b;name2=c format, omitting empty groups, and saves the config
            // file.
            string texto = "";
            for (int g = 0; g < grupos.Count; g++)
            {
                if (grupos[g].Itens.Count == 0) continue;
                if (texto.Length > 0) texto += ";";
                texto += grupos[g].Nome + "=" + Juntar(grupos[g].Itens);
            }
            Plugin.Grupos.Value = texto;
            Plugin.Arquivo.Save();
        }

        // Põe ou tira as chaves da lista de itens que o Store ignora.
        static void MudarPular(List<string> chaves, bool adicionar)
        {
            // Separar lowercases and removes duplicates, so a single Remove takes a key out
            // completely.
            List<string> pular = Separar(Plugin.Pular.Value);
            for (int i = 0; i < chaves.Count; i++)
            {
                if (adicionar)
                {
                    if (!pular.Contains(chaves[i])) pular.Add(chaves[i]);
                }
                else
                {
                    pular.Remove(chaves[i]);
                }
            }
            Plugin.Pular.Value = Juntar(pular);
            Plugin.Arquivo.Save();
        }

        static bool ListaContem(string lista, string chave)
        {
            // Keys from Chave are already lowercase, matching the normalised list.
            return Separar(lista).Contains(chave);
        }

        static List<string> Separar(string texto)
        {
            List<string> r = new List<string>();
            if (string.IsNullOrEmpty(texto)) return r;
            string[] itens = texto.Split(',');
            for (int i = 0; i < itens.Length; i++)
            {
                // " A, b,,a " becomes a and b: entries are trimmed and lowercased, and blanks and
                // repeats are dropped.
                string s = itens[i].Trim().ToLowerInvariant();
                if (s.Length > 0 && !r.Contains(s)) r.Add(s);
            }
            return r;
        }

        static string Juntar(List<string> lista)
        {
            // Joined with commas and no spaces; an empty list gives an empty string.
            string r = "";
            for (int i = 0; i < lista.Count; i++)
            {
                if (r.Length > 0) r += ",";
                r += lista[i];
            }
            return r;
        }

        static bool Intersecta(List<string> a, List<string> b)
        {
            // True when any entry of a also appears in b.
            for (int i = 0; i < a.Count; i++)
                if (b.Contains(a[i])) return true;
            return false;
        }

        // Prefab é a identificação interna do jogo; o nome mostrado é traduzido.
        static string Chave(ItemDrop.ItemData item)
        {
            if (item == null) return "";
            string nome = "";
            // The drop prefab name is preferred, with the shared name as fallback.
            if (item.m_dropPrefab != null) nome = item.m_dropPrefab.name;
            if (string.IsNullOrEmpty(nome) && item.m_shared != null) nome = item.m_shared.m_name;
            if (string.IsNullOrEmpty(nome)) return "";
            nome = nome.ToLowerInvariant();
            // A shared name such as $item_wood becomes wood.
            if (nome.StartsWith("$item_")) nome = nome.Substring(6);
            return nome;
        }

        static void AvisarSempre(string texto)
        {
            // Shown whether or not Plugin.Aviso is on, unlike the other messages.
            Player player = Player.m_localPlayer;
            if (player != null)
                player.Message(MessageHud.MessageType.Center, texto);
        }

        // Evita cargas de barcos, carroças, sepulturas e o obliterador, que não são baús comuns.
        static bool NomeInseguro(string nome)
        {
            // An empty name counts as unsafe; substring checks on the lowercased object name also
            // catch clone suffixes.
            if (string.IsNullOrEmpty(nome)) return true;
            string s = nome.ToLowerInvariant();
            return s.Contains("ship") || s.Contains("karve") || s.Contains("cart") || s.Contains("wagon") ||
                   s.Contains("tombstone") || s.Contains("obliterator");
        }

    }

}
