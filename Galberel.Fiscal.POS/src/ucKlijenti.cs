/*
 * Keeps a customer list in an editable grid and loads and saves it as a binary-serialized file,
 * klijenti.dat, in the working folder. The grid is bound to a List of Kupac through a
 * BindingSource. The read button deserializes the file through a type-restricting binder and adds
 * the customers one by one. It can be stopped by a second click. Save writes the whole bound list
 * back to the same file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using Galberel.Fiscal.Driver;
using Galberel.Fiscal.Driver.Interfaces;

namespace Galberel.Fiscal.POS
{
    public class ucKlijenti : UserControl, IGalberelControl
    {
        private System.Windows.Forms.BindingSource bind;
        /// <summary>
        /// _list backs the grid through bind. Items read from the file are added to it one at a
        /// time, each followed by ResetBindings, because the List raises no change events.
        /// </summary>
        private List<Kupac> _list;
        private IGalberelFiskalniPrinter _printer;
        private System.Windows.Forms.Panel pCommand;
        private System.Windows.Forms.DataGridView dgMain;
        private System.Windows.Forms.Button btnReadFromFP;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox txtDo;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox txtOd;
        private System.Windows.Forms.Button btnNew;
        private System.Windows.Forms.ProgressBar pgMain;
        private System.Windows.Forms.Button btnSave;
        /// <summary>
        /// True only while the load loop runs. A second click on the read button clears it, and the
        /// loop breaks before the next customer.
        /// </summary>
        private bool readKupci = false;
        private DataGridViewTextBoxColumn Sifra;
        private DataGridViewTextBoxColumn Naziv;
        private DataGridViewTextBoxColumn Adresa;
        private DataGridViewTextBoxColumn PostanskiBroj;
        private DataGridViewTextBoxColumn Grad;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        public ucKlijenti()
        {
            InitializeComponent();

            this.btnSave.Click += new EventHandler(btnSave_Click);
            this.btnNew.Click += new EventHandler(btnNew_Click);
            _printer = new GalberelFiskalniPrinter();

            bind = new System.Windows.Forms.BindingSource();
            this.dgMain.AutoGenerateColumns = false;
            _list = new List<Kupac>();
            bind.DataSource = _list;
            dgMain.DataSource = bind;
        }

        /// <summary>
        /// Despite the button name, this reads customers from klijenti.dat, not from the device.
        /// </summary>
        private void btnReadFromFP_Click(object sender, System.EventArgs e)
        {
            // The caption acts as the state flag. The loop sets the stop caption, and a click
            // during the loop arrives here through Application.DoEvents.
            if (btnReadFromFP.Text == "Zaustavi èitanje")
            {
                readKupci = false;
            }
            else
            {
                if (_printer != null)
                {
                    btnReadFromFP.Text = "Zaustavi èitanje";
                    Application.DoEvents();
                    int sifra;
                    Int32.TryParse(txtOd.Text, out sifra);
                    this.readKupci = true;
                    pgMain.Minimum = 0;
                    pgMain.Maximum = 0;
                    _list.Clear();

                    // The binder limits which types the file may contain. A rejected type makes
                    // Deserialize throw, which is handled by the catch below.
                    BinaryFormatter serializer = new BinaryFormatter();
                    serializer.Binder = new KupciBinder();
                    KupciLista kupci = null;
                    FileStream fs = null;
                    try
                    {
                        fs = new FileStream("klijenti.dat", FileMode.Open);
                        fs.Seek(0, SeekOrigin.Begin);
                        kupci = ((KupciLista)(serializer.Deserialize(fs)));
                    }
                    catch (Exception ex)
                    {
                        // On any open or format error, the message is shown and kupci stays null,
                        // so no rows are added.
                        MessageBox.Show(ex.Message);
                    }
                    finally
                    {
                        if (fs != null)
                            fs.Close();
                    }

                    if (kupci != null)
                    {
                        foreach (Kupac kupac in kupci.Kupci)
                        {
                            if (!this.readKupci) break;
                            _list.Add(kupac);
                            bind.ResetBindings(false);
                            Application.DoEvents();
                        }
                    }
                    this.readKupci = false;
                    btnReadFromFP.Text = "Èitaj kupce";
                }
            }
        }

        /// <summary>
        /// Runs only when the list has at least one row, since bind.Current is null for an empty
        /// list. In that case klijenti.dat is left as it was.
        /// </summary>
        private void btnSave_Click(object sender, System.EventArgs e)
        {
            if (bind.Current != null)
            {
                KupciLista lst = new KupciLista();
                for (int i = 0; i < bind.Count; i++)
                {
                    // Moving Position to each index in turn collects the items in list order. It
                    // also moves the grid's current row, which ends on the last one.
                    bind.Position = i;
                    Kupac k = (Kupac)bind.Current;
                    lst.Kupci.Add(k);
                }

                BinaryFormatter serializer = new BinaryFormatter();
                // FileMode.Create truncates an existing file, so after a successful write the file
                // holds exactly the current list.
                FileStream fs = new FileStream("klijenti.dat", FileMode.Create);
                fs.Seek(0, SeekOrigin.Begin);
                serializer.Serialize(fs, lst);
                fs.Flush();
                fs.Close();
            }
        }

        private void btnNew_Click(object sender, System.EventArgs e)
        {
            bind.AddNew();
        }


        private void btnPrint_Click(object sender, EventArgs e)
        {

        }

        private void btnDelete_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Allows only the client list and the program's own types when reading the client file.
        /// </summary>
        private sealed class KupciBinder : SerializationBinder
        {
            /// <summary>
            /// Accepts any assembly whose name starts with Galberel.Fiscal. From mscorlib it
            /// accepts only ArrayList and Lists whose element type name starts with
            /// Galberel.Fiscal. For example, System.Collections.Hashtable from mscorlib is
            /// rejected.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                bool allowed = assemblyName.StartsWith("Galberel.Fiscal", StringComparison.Ordinal)
                    || (assemblyName.StartsWith("mscorlib", StringComparison.Ordinal)
                        && (typeName.StartsWith("System.Collections.Generic.List`1[[Galberel.Fiscal.", StringComparison.Ordinal)
                            || typeName == "System.Collections.ArrayList"));
                if (!allowed)
                    throw new SerializationException("Nedozvoljen tip: " + typeName);
                // Returning null leaves the loading of an allowed type to the formatter's default
                // resolution.
                return null;
            }
        }


        #region IGalberelControl Members

        public bool CanClose()
        {
            return true;
        }

        /// <summary>
        /// Disposes the control and always reports success. CanClose never blocks closing.
        /// </summary>
        public bool Close()
        {
            this.Dispose();
            return true;
        }

        #endregion

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.pCommand = new System.Windows.Forms.Panel();
            this.btnSave = new System.Windows.Forms.Button();
            this.pgMain = new System.Windows.Forms.ProgressBar();
            this.btnNew = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.txtDo = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.txtOd = new System.Windows.Forms.TextBox();
            this.btnReadFromFP = new System.Windows.Forms.Button();
            this.dgMain = new System.Windows.Forms.DataGridView();
            this.Sifra = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Naziv = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Adresa = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.PostanskiBroj = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Grad = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.pCommand.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgMain)).BeginInit();
            this.SuspendLayout();
            // 
            // pCommand
            // 
            this.pCommand.Controls.Add(this.btnSave);
            this.pCommand.Controls.Add(this.pgMain);
            this.pCommand.Controls.Add(this.btnNew);
            this.pCommand.Controls.Add(this.label2);
            this.pCommand.Controls.Add(this.txtDo);
            this.pCommand.Controls.Add(this.label1);
            this.pCommand.Controls.Add(this.txtOd);
            this.pCommand.Controls.Add(this.btnReadFromFP);
            this.pCommand.Dock = System.Windows.Forms.DockStyle.Top;
            this.pCommand.Location = new System.Drawing.Point(0, 0);
            this.pCommand.Name = "pCommand";
            this.pCommand.Size = new System.Drawing.Size(1479, 89);
            this.pCommand.TabIndex = 0;
            // 
            // btnSave
            // 
            this.btnSave.Location = new System.Drawing.Point(695, 18);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(129, 42);
            this.btnSave.TabIndex = 22;
            this.btnSave.Text = "Spremi izmjene";
            this.btnSave.UseVisualStyleBackColor = true;
            // 
            // pgMain
            // 
            this.pgMain.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pgMain.Location = new System.Drawing.Point(0, 66);
            this.pgMain.Name = "pgMain";
            this.pgMain.Size = new System.Drawing.Size(1479, 23);
            this.pgMain.TabIndex = 21;
            // 
            // btnNew
            // 
            this.btnNew.Location = new System.Drawing.Point(560, 18);
            this.btnNew.Name = "btnNew";
            this.btnNew.Size = new System.Drawing.Size(129, 42);
            this.btnNew.TabIndex = 20;
            this.btnNew.Text = "Novi klijent";
            this.btnNew.UseVisualStyleBackColor = true;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(164, 10);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(52, 14);
            this.label2.TabIndex = 19;
            this.label2.Text = "Do šifre:";
            // 
            // txtDo
            // 
            this.txtDo.Location = new System.Drawing.Point(168, 29);
            this.txtDo.MaxLength = 13;
            this.txtDo.Name = "txtDo";
            this.txtDo.Size = new System.Drawing.Size(114, 22);
            this.txtDo.TabIndex = 18;
            this.txtDo.Text = "100";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(37, 10);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(53, 14);
            this.label1.TabIndex = 17;
            this.label1.Text = "Od šifre:";
            // 
            // txtOd
            // 
            this.txtOd.Location = new System.Drawing.Point(41, 29);
            this.txtOd.MaxLength = 13;
            this.txtOd.Name = "txtOd";
            this.txtOd.Size = new System.Drawing.Size(114, 22);
            this.txtOd.TabIndex = 16;
            this.txtOd.Text = "1";
            // 
            // btnReadFromFP
            // 
            this.btnReadFromFP.Location = new System.Drawing.Point(325, 18);
            this.btnReadFromFP.Name = "btnReadFromFP";
            this.btnReadFromFP.Size = new System.Drawing.Size(138, 42);
            this.btnReadFromFP.TabIndex = 15;
            this.btnReadFromFP.Text = "Učitaj sa uređaja";
            this.btnReadFromFP.UseVisualStyleBackColor = true;
            this.btnReadFromFP.Click += new System.EventHandler(this.btnReadFromFP_Click);
            // 
            // dgMain
            // 
            this.dgMain.AllowUserToOrderColumns = true;
            this.dgMain.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgMain.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Sifra,
            this.Naziv,
            this.Adresa,
            this.PostanskiBroj,
            this.Grad});
            this.dgMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgMain.Location = new System.Drawing.Point(0, 89);
            this.dgMain.MultiSelect = false;
            this.dgMain.Name = "dgMain";
            this.dgMain.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgMain.Size = new System.Drawing.Size(1479, 515);
            this.dgMain.TabIndex = 11;
            // 
            // Sifra
            // 
            this.Sifra.DataPropertyName = "IDBroj";
            this.Sifra.HeaderText = "IBK";
            this.Sifra.MaxInputLength = 13;
            this.Sifra.Name = "Sifra";
            this.Sifra.Width = 150;
            // 
            // Naziv
            // 
            this.Naziv.DataPropertyName = "Naziv";
            this.Naziv.HeaderText = "Naziv";
            this.Naziv.MaxInputLength = 72;
            this.Naziv.Name = "Naziv";
            this.Naziv.Width = 300;
            // 
            // Adresa
            // 
            this.Adresa.DataPropertyName = "Adresa";
            this.Adresa.HeaderText = "Adresa";
            this.Adresa.Name = "Adresa";
            this.Adresa.Width = 300;
            // 
            // PostanskiBroj
            // 
            this.PostanskiBroj.DataPropertyName = "PostanskiBroj";
            this.PostanskiBroj.HeaderText = "PoštanskiBroj";
            this.PostanskiBroj.Name = "PostanskiBroj";
            // 
            // Grad
            // 
            this.Grad.DataPropertyName = "Grad";
            this.Grad.HeaderText = "Grad";
            this.Grad.Name = "Grad";
            // 
            // ucKlijenti
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 14F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.dgMain);
            this.Controls.Add(this.pCommand);
            this.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.Name = "ucKlijenti";
            this.Size = new System.Drawing.Size(1479, 604);
            this.pCommand.ResumeLayout(false);
            this.pCommand.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgMain)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
