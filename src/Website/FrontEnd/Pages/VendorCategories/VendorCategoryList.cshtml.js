Vue.createApp({
    setup() {
        const mainGridRef = Vue.ref(null);
        const mainModalRef = Vue.ref(null);
        const { state, handler } = useListPage({
            url: '/api/vendor-categories',
            title: 'Vendor Category',
            blank: { id: 0, name: '', description: '' },
            columns: [
                { title: 'Name', field: 'name' },
                { title: 'Description', field: 'description' }
            ],
            gridRef: mainGridRef,
            modalRef: mainModalRef
        });
        return { mainGridRef, mainModalRef, state, handler };
    }
}).mount('#app');
